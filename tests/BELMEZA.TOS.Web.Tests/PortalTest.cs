using System.Globalization;
using AngleSharp.Dom;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;
using BELMEZA.TOS.Web.RCL.Components.Home;
using BELMEZA.TOS.Web.Shared.State;
using BlazorBootstrap;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SignIn;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>
/// A bUnit context with the services the program registers (AddTransferOfServicePortal with the
/// settings of appsettings.json), the "TOSWebApi" client answered by a FakeWebApi, the stand-in
/// user signed in through sessionStorage and JS interop in Loose mode.
/// </summary>
public abstract class PortalTest : BunitContext
{
    public const string Email = "closer@summittitle.example";

    public static readonly Dictionary<string, string?> Settings = new()
    {
        ["TOSWebApi:BaseAddress"] = "http://127.0.0.1:5100/",
        ["AzureAdB2C:Authority"] = "http://127.0.0.1:5100/b2c",
        ["AzureAdB2C:ClientId"] = "client-1",
        ["AzureAdB2C:AuthorizationEndpoint"] = "http://127.0.0.1:5100/b2c/authorize",
        ["AzureAdB2C:ProfileEditingPolicyName"] = "B2C_1_profile_editing",
        ["AzureAdB2C:PasswordResetPolicyName"] = "B2C_1_password_reset",
        ["AzureAdB2C:StandIn:Email"] = Email,
        ["AzureAdB2C:StandIn:Name"] = "Casey Closer",
        ["AzureAdB2C:StandIn:TitleCompanyName"] = "SUMMIT",
        ["AzureAdB2C:StandIn:TitleCompanyDescription"] = "Summit Title Company",
        ["AzureAdB2C:StandIn:ContactName"] = "Casey Closer",
        ["AzureAdB2C:StandIn:ContactPhoneNumber"] = "555-555-0142",
    };

    protected FakeWebApi Api { get; } = new();

    protected IApplicationState State => Services.GetRequiredService<IApplicationState>();

    protected BunitNavigationManager Nav => Services.GetRequiredService<BunitNavigationManager>();

    protected PortalTest()
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        JSInterop.Mode = JSRuntimeMode.Loose;
        SignIn(Email);
        // bUnit's placeholders for authorization would hide the program's own registrations.
        foreach (var placeholder in Services.Where(d => d.ImplementationType?.Name.StartsWith("Placeholder") == true).ToList())
        {
            Services.Remove(placeholder);
        }
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(Settings).Build();
        Services.AddSingleton(configuration);
        Services.AddTransferOfServicePortal(configuration);
        Services.AddHttpClient("TOSWebApi").ConfigurePrimaryHttpMessageHandler(() => Api);

        Api.Answer("GET configuration/applicationHours", Enum.GetNames<DayOfWeek>().Select(day => new ApplicationHour { Day = day, Start = "00:00", End = "23:59" }))
           .Answer("GET configuration/states", new[] { new USState { Name = "Colorado", Value = "CO" } })
           .Answer("GET configuration/emailconfiguration", new { })
           .Answer("GET configuration/errorconfiguration", new ErrorConfiguration { Message = new() { One = "Error one", Two = "Error two" } })
           .Answer("GET configuration/dwdbusinessdaysconfiguration", new DWDBusinessDayConfiguration { Minimum = "2", Maximum = "12" })
           .Answer("GET tosquery/pending/fhd", new List<PendingRequest>())
           .Answer("GET account/ispermitted", "true")
           .Answer("POST audit", "")
           .Answer("GET tosquery/emailfhd", new EmailDetail { premiseId = "2000000009" })
           .Answer("POST premcharupdate", "")
           .Answer("POST MandrillSendEmail", "");
    }

    /// <summary>What sessionStorage holds for the sign-in stand-in (null: nobody signed in).</summary>
    protected void SignIn(string? email)
        => JSInterop.Setup<string?>("sessionStorage.getItem", StandInAuthenticationService.SessionStorageKey).SetResult(email);

    protected IRenderedComponent<ModalServiceHost> RenderModalHost() => Render<ModalServiceHost>();

    /// <summary>Renders Home and waits until its start-up work is done (the privacy statement is its last step).</summary>
    protected IRenderedComponent<HomeComponent> RenderHome()
    {
        var home = Render<HomeComponent>();
        home.WaitForAssertion(() => Assert.True(home.FindAll("#customerPrivacyModal").SingleOrDefault()?.GetAttribute("style") is string style
                                                && (State.CustomerPrivacy || style.StartsWith("display:block"))));
        return home;
    }

    /// <summary>The one modal the host shows.</summary>
    protected static IElement Modal(IRenderedComponent<ModalServiceHost> host)
    {
        host.WaitForAssertion(() => Assert.Single(host.FindAll("div.modal")));
        return host.Find("div.modal");
    }

    /// <summary>The body of the request sent to the route (the n-th of them).</summary>
    protected string Body(string route, int n = 0) => Api.Calls.Where(c => $"{c.Method} {c.Path}" == route).ElementAt(n).Body;

    // Events are awaited: a sync Click() returns at once while the renderer is busy with a callback.
    protected static Task Type(IElement input, string value) => input.ChangeAsync(new ChangeEventArgs { Value = value });

    protected static Task Click(IElement element) => element.ClickAsync(new MouseEventArgs());

    protected static Task Submit(IElement form) => form.SubmitAsync(EventArgs.Empty);

    protected static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>Clicks the search result on Home, as the user does to reach /currentserviceinformation.</summary>
    protected async Task OpenSearchResult()
    {
        State.SearchPremiseResults = new() { SearchRow };
        Api.Answer("GET tosquery/account3", Account("WATER"));
        var home = RenderHome();
        await Click(home.Find("td.clickable"));
        await Eventually(() => Assert.EndsWith("/currentserviceinformation", Nav.Uri));
    }

    /// <summary>Clicks the pending row on Home, as the user does to reach the pending pages.</summary>
    protected async Task OpenPendingRow(PendingRequest pending)
    {
        Api.Answer("GET tosquery/pending/fhd", new[] { pending });
        var home = RenderHome();
        await Click(home.Find("td.clickable"));
        Api.Calls.Clear();
    }

    /// <summary>Renders a page and waits until its loading card is gone.</summary>
    protected IRenderedComponent<T> RenderLoaded<T>() where T : IComponent
    {
        var page = Render<T>();
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading...", page.Markup));
        return page;
    }

    /// <summary>Retries the assertion for up to 5 s: for results that no render follows (navigation, calls).</summary>
    protected static async Task Eventually(Action assertion)
    {
        for (DateTime stop = DateTime.Now.AddSeconds(5); ; await Task.Delay(10))
        {
            try { assertion(); return; }
            catch (Exception) when (DateTime.Now < stop) { }
        }
    }

    public static SearchPremiseResult SearchRow => new()
    {
        urlDisplayText = "123 N MAIN ST", accountId = "1000000001", premiseId = "2000000001", primaryName = "PAT SELLER",
        houseNumber = "123", streetPrefix = "N", streetName = "MAIN", streetType = "ST", unit = "", city = "DENVER", postal = "80202",
    };

    public static AccountDetail Account(params string[] services) => new()
    {
        accountId = "1000000001", premiseId = "2000000001", currentName = "PAT SELLER", currentAmount = "45.1", lastBillAmount = "60",
        highestAmount = "1234.5", numberUnits = "", Services = services.ToList(),
        pendingDate = "12/18/2026", pendingName = "PAT BUYER", pendingMailSource = "PREM", pendingPremiseMail = "5 ELM ST",
        pendingPremiseCity = "DENVER", pendingPremisePostal = "802031234", pendingPersonMail = "9 OAK AVE", pendingPersonCity = "BOULDER",
        pendingPersonState = "CO", pendingPersonPostal = "80301",
        FinalBillMailingAddresses = new() { new() { value = "9 OAK AVE|BOULDER|CO|80301", display = "9 OAK AVE, BOULDER" } },
    };

    public static PendingRequest Pending(string flag = "Y", int daysAfterPlusOne = 5, bool cancelActive = true) => new()
    {
        urlDisplayText = "5 ELM ST", city = "DENVER", postal = "80203", effectiveDate = "12/18/2026", pendingFlag = flag,
        accountId = "1000000002", premiseId = "2000000002", houseNumber = "5", streetPrefix = "", streetName = "ELM", streetType = "ST",
        unit = "", dwdBusinessDatePlusOne = new DateTime(2026, 12, 18).AddDays(-daysAfterPlusOne), isCancelRequestButtonActive = cancelActive,
    };
}
