// Stand-in for the portal's web API, which cannot be had here: the seed data (seed.json, read at
// start) and the in-memory state the routes work on. Nothing is written back to the seed file.
using System.Globalization;
using System.Text.Json;
using BELMEZA.TOS.Shared;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;

namespace TOSWebApi;

public sealed record TitleCompany(string Name, string Description, List<string> Domains);
public sealed record User(string Email, string Name, string Company, SearchLimit? Quota = null);

/// <summary>A premise and its account; FinalBillMailingAddresses: known ones besides the premise's own.</summary>
public sealed record Premise(string PremiseId, string AccountId, string HouseNumber, string StreetName, string City, string Postal,
    string PrimaryName, string CurrentAmount, string LastBillAmount, string HighestAmount, List<string> Services, string CustomerEmail,
    string StreetPrefix = "", string StreetType = "", string Building = "", string Unit = "", string NumberUnits = "",
    List<FinalBillMailingAddress>? FinalBillMailingAddresses = null)
{
    /// <summary>"123 N MAIN ST", with " Bldg B" and " Unit 12" when the premise has them.</summary>
    public string Line => string.Join(" ", new[] { HouseNumber, StreetPrefix, StreetName, StreetType,
        Building == "" ? "" : "Bldg " + Building, Unit == "" ? "" : "Unit " + Unit }.Where(s => s != ""));
}

/// <summary>A pending transfer of service (premise characteristic TRANOFSV).</summary>
public sealed class Transfer
{
    public string Company { get; set; } = ""; public string PremiseId { get; set; } = ""; public string Flag { get; set; } = "Y";
    public int BusinessDaysAhead { get; set; }   // seed only: the effective date is computed at start
    public DateTime EffectiveDate { get; set; }
    public string BuyerName { get; set; } = ""; public string MailSource { get; set; } = "PREM";
    public string PersonMail { get; set; } = ""; public string PersonCity { get; set; } = "";
    public string PersonState { get; set; } = ""; public string PersonPostal { get; set; } = "";
}

public sealed record SeedConfiguration(List<ApplicationHour> ApplicationHours, List<USState> States,
    JsonElement EmailConfiguration /* the model has no members: served as stored */,
    ErrorConfiguration ErrorConfiguration, DWDBusinessDayConfiguration DwdBusinessDays);

public sealed record Seed(List<TitleCompany> TitleCompanies, List<User> Users, SeedConfiguration Configuration,
    List<Premise> Premises, List<Transfer> PendingTransfers);

/// <summary>The signed-in user: e-mail from the bearer token, company from its domain.</summary>
public sealed record Caller(string Email, TitleCompany Company, User? User);

public sealed class Store
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;
    private readonly object _gate = new();
    private readonly Dictionary<(string, DateOnly), int> _searchCounts = new();
    private readonly Dictionary<string, Transfer> _lastDeleted = new();   // by premise: an update is delete + add
    public Seed Seed { get; }
    private readonly List<Audit> _audits = new();
    private readonly List<MandrilSendEmailRequest> _emails = new();

    public Store(string path)
    {
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        foreach (var t in Seed.PendingTransfers) t.EffectiveDate = BusinessDay(t.BusinessDaysAhead);
    }

    public static DateTime? ParseDate(string? s) => DateTime.TryParse(s, Inv, DateTimeStyles.None, out var d) ? d.Date : null;
    private static DateTime BusinessDay(int n) => ParseDate(Util.GetDWDDateAfterNBusinessDays(DateTime.Today, n, false))!.Value;
    private static string Fmt(DateTime d) => d.ToString("MM/dd/yyyy", Inv);
    private (string, DateOnly) Today(Caller c) => (c.Email, DateOnly.FromDateTime(DateTime.Today));

    /// <summary>The caller of "Bearer &lt;e-mail&gt;", or null when missing or not of a title company.</summary>
    public Caller? Identify(string authorization)
    {
        if (!authorization.StartsWith("Bearer ", NoCase)) return null;
        string email = authorization[7..].Trim().ToLowerInvariant();
        string domain = email[(email.LastIndexOf('@') + 1)..];
        var company = Seed.TitleCompanies.FirstOrDefault(c => c.Domains.Any(d => d.Equals(domain, NoCase)));
        return email.Contains('@') && company is not null
            ? new Caller(email, company, Seed.Users.FirstOrDefault(u => u.Email.Equals(email, NoCase))) : null;
    }

    public Premise? FindPremise(string premiseId) => Seed.Premises.FirstOrDefault(p => p.PremiseId == premiseId);
    private Transfer? PendingOf(string premiseId, Caller c) =>
        Seed.PendingTransfers.FirstOrDefault(t => t.PremiseId == premiseId && t.Company == c.Company.Name);

    public SearchLimit Limit(Caller caller)
    {
        var q = caller.User?.Quota;   // the seed's quota record holds MaxSearchCount and the alert hours and counts
        var l = q is null ? new SearchLimit() : JsonSerializer.Deserialize<SearchLimit>(JsonSerializer.Serialize(q))!;
        lock (_gate) l.CurrentSearchCount = _searchCounts.GetValueOrDefault(Today(caller));
        bool Alert(int hour, int count) => count > 0 && l.CurrentSearchCount == count && DateTime.Now.Hour >= hour;
        l.isRecordFound = q is not null;
        l.isAllowSearch = q is not null && l.CurrentSearchCount < l.MaxSearchCount;
        l.isSendEmail = Alert(l.Alert1Hour, l.Alert1Count) || Alert(l.Alert2Hour, l.Alert2Count) || Alert(l.Alert3Hour, l.Alert3Count);
        return l;
    }

    /// <summary>Counts one search; null at the daily maximum. criteria(header name): "" = not given.</summary>
    public PremiseAddress? Search(Caller caller, Func<string, string> criteria)
    {
        lock (_gate)
        {
            int n = _searchCounts.GetValueOrDefault(Today(caller));
            if (caller.User?.Quota is { } q && n >= q.MaxSearchCount) return null;
            _searchCounts[Today(caller)] = n + 1;
            bool Is(string name, string value) => criteria(name) is var given && (given == "" || given.Equals(value, NoCase));
            string street = criteria("streetName"), zip = criteria("postal");
            var found = Seed.Premises.Where(p => Is("houseNumber", p.HouseNumber) && Is("streetPrefix", p.StreetPrefix)
                    && p.StreetName.StartsWith(street, NoCase) && Is("streetType", p.StreetType) && Is("unit", p.Unit)
                    && Is("city", p.City) && (zip == "" || zip[..Math.Min(5, zip.Length)] == p.Postal)
                    && !Seed.PendingTransfers.Any(t => t.PremiseId == p.PremiseId))
                .OrderBy(p => p.StreetName).ThenBy(p => p.HouseNumber)
                .Select(p => new SearchPremiseResult
                {
                    urlDisplayText = p.Line, accountId = p.AccountId, premiseId = p.PremiseId, primaryName = p.PrimaryName,
                    houseNumber = p.HouseNumber, streetPrefix = p.StreetPrefix, streetName = p.StreetName, streetType = p.StreetType,
                    building = p.Building, unit = p.Unit, city = p.City, postal = p.Postal
                });
            return new PremiseAddress { SearchPremiseResults = found.ToList() };
        }
    }

    public List<PendingRequest> Pending(Caller caller)
    {
        DateTime plusOne = BusinessDay(1);
        lock (_gate)
            return Seed.PendingTransfers.Where(t => t.Company == caller.Company.Name).OrderBy(t => t.EffectiveDate)
                .Select(t => (t, p: FindPremise(t.PremiseId)!)).Where(x => x.p is not null)
                .Select(x => new PendingRequest
                {
                    urlDisplayText = x.p.Line, city = x.p.City, postal = x.p.Postal, effectiveDate = Fmt(x.t.EffectiveDate),
                    pendingFlag = x.t.Flag, accountId = x.p.AccountId, premiseId = x.p.PremiseId, houseNumber = x.p.HouseNumber,
                    streetPrefix = x.p.StreetPrefix, streetName = x.p.StreetName, streetType = x.p.StreetType, unit = x.p.Unit,
                    dwdBusinessDatePlusOne = plusOne, isCancelRequestButtonActive = x.t.EffectiveDate > plusOne
                }).ToList();
    }

    public AccountDetail? Account(Caller caller, string premiseId, string accountId)
    {
        lock (_gate)
        {
            if (FindPremise(premiseId) is not { } p || p.AccountId != accountId) return null;
            var t = PendingOf(premiseId, caller);
            string line = p.Line.ToUpperInvariant();
            return new AccountDetail
            {
                accountId = p.AccountId, premiseId = p.PremiseId, currentName = p.PrimaryName, currentAmount = p.CurrentAmount,
                lastBillAmount = p.LastBillAmount, highestAmount = p.HighestAmount, numberUnits = p.NumberUnits,
                pendingDate = t is null ? "" : Fmt(t.EffectiveDate), pendingName = t?.BuyerName ?? "",
                pendingMailSource = t?.MailSource ?? "", pendingPremiseMail = t is null ? "" : p.Line,
                pendingPremiseCity = t is null ? "" : p.City, pendingPremisePostal = t is null ? "" : p.Postal,
                pendingPersonMail = t?.PersonMail ?? "", pendingPersonCity = t?.PersonCity ?? "",
                pendingPersonState = t?.PersonState ?? "", pendingPersonPostal = t?.PersonPostal ?? "",
                PremiseFullAddress = $"{p.Line} {p.City}, CO {p.Postal}", Services = p.Services.ToList(),
                FinalBillMailingAddresses = (p.FinalBillMailingAddresses ?? new())
                    .Prepend(new() { value = $"{line}|{p.City}|CO|{p.Postal}", display = $"{line}, {p.City}, CO {p.Postal}" }).ToList()
            };
        }
    }

    /// <summary>premcharupdate: null when done, else why it was refused.</summary>
    public string? UpdateCharacteristic(Caller caller, EntityCharacteristic c)
    {
        if (!"TRANOFSV".Equals(c.Type, NoCase)) return $"Unknown characteristic type '{c.Type}'.";
        if (FindPremise(c.EntityId ?? "") is not { } p) return $"Premise '{c.EntityId}' was not found.";
        if (ParseDate(c.EffectiveDate) is not { } date) return $"Effective date '{c.EffectiveDate}' is not a date.";
        lock (_gate)
        {
            if ("delete".Equals(c.TransactionType, NoCase))
            {
                var t = Seed.PendingTransfers.FirstOrDefault(x => x.PremiseId == p.PremiseId && x.Company == caller.Company.Name && x.EffectiveDate == date);
                if (t is null) return $"No transfer of service is pending for premise {p.PremiseId} on {Fmt(date)}.";
                Seed.PendingTransfers.Remove(t);
                _lastDeleted[p.PremiseId] = t;
                return null;
            }
            if (!"add".Equals(c.TransactionType, NoCase)) return $"Unknown transaction type '{c.TransactionType}'.";
            if (p.Services.Count == 0) return $"Premise {p.PremiseId} has no services: not eligible for a transfer of service.";
            if (date <= DateTime.Today || Util.GetDWDDateAfterNBusinessDays(date, 1, true) != Fmt(date))
                return $"{Fmt(date)} is not a business day after today.";
            if (Seed.PendingTransfers.Any(t => t.PremiseId == p.PremiseId))
                return $"A transfer of service is already pending for premise {p.PremiseId}.";
            // After a delete of this premise (an update moving the date) the transfer keeps its details.
            var added = _lastDeleted.Remove(p.PremiseId, out var old) && old.Company == caller.Company.Name
                ? old : new Transfer { Company = caller.Company.Name, PremiseId = p.PremiseId };
            (added.EffectiveDate, added.Flag) = (date, "Y");
            Seed.PendingTransfers.Add(added);
            return null;
        }
    }

    public void AddAudit(Audit audit) { lock (_gate) _audits.Add(audit); }

    /// <summary>Keeps the e-mail; a "New" one gives the new transfer its buyer. Null when done, else why not.</summary>
    public string? AddEmail(Caller caller, MandrilSendEmailRequest r)
    {
        lock (_gate)
        {
            _emails.Add(r);
            string type = r.EmailData?.EmailType ?? "", premiseId = r.EmailData?.premiseId ?? r.PremiseData?.premiseId ?? "";
            if ("Cancellation".Equals(type, NoCase)) _lastDeleted.Remove(premiseId);
            if (!"New".Equals(type, NoCase)) return null;
            if (PendingOf(premiseId, caller) is not { } t) return $"No transfer of service is pending for premise '{premiseId}'.";
            if (r.TransferOfServiceFormInput is not { } form) return "The New e-mail carries no transfer of service form.";
            t.BuyerName = form.BuyerName ?? "";
            var a = form.BuyerMailingAddressData;
            (t.MailSource, t.PersonMail, t.PersonCity, t.PersonState, t.PersonPostal) = form.SameAsPremiseAddress || a is null
                ? ("PREM", "", "", "", "")
                : ("PERS", $"{a.AddressLine1} {a.Unit}".Trim(), a.City?.Trim() ?? "", a.State?.Trim() ?? "", (a.ZipCode ?? "").Replace("-", "").Trim());
            return null;
        }
    }
}
