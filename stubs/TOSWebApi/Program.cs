// Stand-in for the portal's web API (the "TOSWebApi" routes and the B2C user-flow address), which
// cannot be had here. Works on seed.json in memory; caller = "Authorization: Bearer <e-mail>".
using BELMEZA.TOS.Shared.Models.Input;
using TOSWebApi;

var builder = WebApplication.CreateBuilder(args);
string[] appOrigins = builder.Configuration.GetSection("AppOrigins").Get<string[]>() ?? [];
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins(appOrigins).AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, builder.Configuration["SeedFile"] ?? "seed.json")));

var app = builder.Build();
app.UseCors();
var log = app.Logger;

static string H(HttpContext ctx, string name) => ctx.Request.Headers[name].ToString().Trim();
static Caller? Who(HttpContext ctx, Store s) => s.Identify(ctx.Request.Headers.Authorization.ToString());
static IResult NoCaller() => Results.Text("Unknown caller: not a title company's e-mail address.", statusCode: 401);

app.MapGet("account/ispermitted", (HttpContext ctx, Store s) =>
    Who(ctx, s) is null ? Results.StatusCode(403) : Results.Ok());

app.MapGet("configuration/applicationHours", (Store s) => s.Seed.Configuration.ApplicationHours);
app.MapGet("configuration/states", (Store s) => s.Seed.Configuration.States);
app.MapGet("configuration/emailconfiguration", (Store s) => s.Seed.Configuration.EmailConfiguration);
app.MapGet("configuration/errorconfiguration", (Store s) => s.Seed.Configuration.ErrorConfiguration);
app.MapGet("configuration/dwdbusinessdaysconfiguration", (Store s) => s.Seed.Configuration.DwdBusinessDays);

app.MapGet("tosquery/limit/fhd", (HttpContext ctx, Store s) =>
    Who(ctx, s) is { } c ? Results.Ok(s.Limit(c)) : NoCaller());

app.MapGet("tosquery/premaddrfhd", (HttpContext ctx, Store s) =>
{
    if (Who(ctx, s) is not { } c) return NoCaller();
    var result = s.Search(c, name => H(ctx, name));
    return result is null ? Results.Text("The daily search limit has been reached.", statusCode: 429) : Results.Ok(result);
});

app.MapGet("tosquery/pending/fhd", (HttpContext ctx, Store s) =>
    Who(ctx, s) is { } c ? Results.Ok(s.Pending(c)) : NoCaller());

app.MapGet("tosquery/account3", (HttpContext ctx, Store s) =>
{
    if (Who(ctx, s) is not { } c) return NoCaller();
    string premId = H(ctx, "premId"), acctId = H(ctx, "acctId");
    return s.Account(c, premId, acctId) is { } a ? Results.Ok(a) : Results.NotFound($"Account '{acctId}' at premise '{premId}' was not found.");
});

app.MapGet("tosquery/emailfhd", (HttpContext ctx, Store s) =>
{
    if (Who(ctx, s) is null) return NoCaller();
    string premId = H(ctx, "premId"), acctId = H(ctx, "acctId");
    return s.FindPremise(premId) is { } p && p.AccountId == acctId
        ? Results.Ok(new EmailDetail { premiseId = p.PremiseId, EmailType = "", requestType = "" })
        : Results.NotFound($"No e-mail details for account '{acctId}' at premise '{premId}'.");
});

app.MapPost("premcharupdate", (HttpContext ctx, Store s, EntityCharacteristic body) =>
{
    if (Who(ctx, s) is not { } c) return NoCaller();
    string? error = s.UpdateCharacteristic(c, body);
    log.LogInformation("premcharupdate {Transaction} {Type} {Premise} {Date} by {Caller}: {Outcome}",
        body.TransactionType, body.Type, body.EntityId, body.EffectiveDate, c.Email, error ?? "done");
    return error is null ? Results.Ok() : Results.Text(error, statusCode: 400);
});

app.MapPost("audit", (HttpContext ctx, Store s, Audit body) =>
{
    if (Who(ctx, s) is null) return NoCaller();
    s.AddAudit(body);
    log.LogInformation("AUDIT Action={Action} SessionId={SessionId} PremiseId={PremiseId} AccountId={AccountId} EmailAddress={EmailAddress} Comment={Comment}",
        body.Action, body.SessionId, body.PremiseId, body.AccountId, body.EmailAddress, body.Comment);
    return Results.Ok();
});

app.MapPost("MandrillSendEmail", (HttpContext ctx, Store s, MandrilSendEmailRequest body) =>
{
    if (Who(ctx, s) is not { } c) return NoCaller();
    string? error = s.AddEmail(c, body);
    if (body.AdminEmailData is { } admin)
        log.LogInformation("E-MAIL (not sent) to administrators: {Subject} (important: {IsImportant})", admin.Subject, admin.IsImportant);
    if (body.EmailData is { } e)
        log.LogInformation("E-MAIL (not sent) {Type} '{RequestType}' premise {Premise}: customer {Customer}, confirmation {Confirmation}",
            e.EmailType, e.requestType, e.premiseId, s.FindPremise(e.premiseId ?? "")?.CustomerEmail, body.TransferOfServiceFormInput?.ConfirmationEmailAddress);
    return error is null ? Results.Ok() : Results.Text(error, statusCode: 400);
});

// The Azure AD B2C user flow, completed at once: back to the app's redirect_uri with the same state.
app.MapGet("b2c/authorize", (string? redirect_uri, string? state, string? p) =>
{
    // Azure AD B2C runs the user flow named by p and checks client_id and the registered reply
    // address. This stub shows no page, binds only redirect_uri, state and p, and accepts any
    // redirect_uri whose scheme, host and port are listed in AppOrigins.
    if (!Uri.TryCreate(redirect_uri, UriKind.Absolute, out var target)
        || !appOrigins.Contains(target.GetLeftPart(UriPartial.Authority), StringComparer.OrdinalIgnoreCase))
        return Results.Text("redirect_uri is missing or is not an address of the app.", statusCode: 400);
    log.LogInformation("B2C user flow {Policy} completed, back to {RedirectUri}", p, redirect_uri);
    string sep = target.Query.Length > 0 ? "&" : "?";
    // On success B2C also returns the requested id_token, but here only state is sent back.
    return Results.Redirect($"{redirect_uri}{sep}state={Uri.EscapeDataString(state ?? "")}");
});

app.Run();
