/*
 * Drives Home through bUnit against the canned FakeWebApi answers that PortalTest sets up,
 * covering start-up loading, the premise search and the routing of pending rows. Each test
 * overrides or adds answers before rendering, then checks three things: what Home rendered, the
 * requests the fake recorded (routes, headers and bodies), and where the navigation manager went.
 * Search clears the recorded calls after Home's start-up, so the route assertions see only the
 * search's own requests. Results that cause a re-render are awaited with WaitForAssertion, while
 * navigation, which no render follows, is polled with Eventually.
 */
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;
using BELMEZA.TOS.Web.RCL.Components.Home;
using Bunit;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>Job 2: Home start-up.</summary>
public class HomeStartUpTests : PortalTest
{
    [Fact]
    public async Task Home_loads_the_configuration_once_fills_the_pending_table_and_shows_the_privacy_statement_until_accepted()
    {
        // One pending row replaces the empty list PortalTest answers by default, so Home's pending
        // table gets exactly one clickable cell.
        Api.Answer("GET tosquery/pending/fhd", new[] { Pending() });

        var home = RenderHome();
        Assert.Equal("5 ELM ST", home.Find("td.clickable").TextContent);
        // The session id travels as a request header; the fake keeps each call's headers, so Last
        // can read it back.
        Assert.Equal(State.SessionId, Api.Last("GET tosquery/pending/fhd").Headers["sessionId"]);
        Assert.StartsWith("display:block", home.Find("#customerPrivacyModal").GetAttribute("style"));
        // Accepting must hide the modal at once; the second render below checks that the
        // acceptance outlives the component.
        await Click(home.Find("#customerPrivacyModal button"));
        Assert.StartsWith("display:none", home.Find("#customerPrivacyModal").GetAttribute("style"));

        // The second Home shares the application state with the first, so it fetches the pending
        // list again but not the configuration, and it keeps the privacy modal hidden.
        var again = RenderHome();
        Assert.Equal(2, Api.Routes.Count(r => r == "GET tosquery/pending/fhd"));
        // Counted over both renders, so any configuration request the second render repeats pushes
        // the total above five.
        Assert.Equal(5, Api.Routes.Count(r => r.StartsWith("GET configuration/")));
        Assert.StartsWith("display:none", again.Find("#customerPrivacyModal").GetAttribute("style"));
    }

    [Fact]
    public async Task Outside_the_application_hours_Home_sends_the_user_to_applicationnotavailable()
    {
        // An empty hours list leaves no day on which the application is open, whatever the current
        // time.
        Api.Answer("GET configuration/applicationHours", Array.Empty<ApplicationHour>());

        Render<HomeComponent>();

        // Navigation re-renders nothing in Home, so the URI is polled instead of waited for with
        // WaitForAssertion.
        await Eventually(() => Assert.EndsWith("/applicationnotavailable", Nav.Uri));
    }
}

/// <summary>Job 3: the premise search.</summary>
public class SearchTests : PortalTest
{
    /// <summary>
    /// The limit argument is what the limit check answers, and it decides how far the search gets;
    /// the inputs are filled through awaited change events before the form is submitted.
    /// </summary>
    private async Task<IRenderedComponent<HomeComponent>> Search(SearchLimit limit, string streetName = "MAIN")
    {
        Api.Answer("GET tosquery/limit/fhd", limit)
           .Answer("GET tosquery/premaddrfhd", new PremiseAddress { SearchPremiseResults = new() { SearchRow } });
        var home = RenderHome();
        // Drops Home's start-up requests, so a test's route list starts with the search itself.
        Api.Calls.Clear();
        await Type(home.Find("input[placeholder='eg: 123123']"), "123");
        await Type(home.Find("select"), "N");
        await Type(home.Find("input[placeholder='eg: MAIN']"), streetName);
        await Submit(home.Find("form"));
        return home;
    }

    [Fact]
    public async Task An_allowed_search_audits_SEARCH_sends_the_criteria_as_headers_and_lists_the_results_which_Clear_empties()
    {
        var home = await Search(new SearchLimit { isAllowSearch = true, isRecordFound = true });

        home.WaitForAssertion(() => Assert.Equal("123 N MAIN ST", home.Find("td.clickable").TextContent));
        // The order is part of the rule: the limit check comes first, and the audit is posted
        // before the premise lookup.
        Assert.Equal(new[] { "GET tosquery/limit/fhd", "POST audit", "GET tosquery/premaddrfhd" }, Api.Routes);
        Assert.Contains("\"action\":\"SEARCH\"", Body("POST audit"));
        var headers = Api.Last("GET tosquery/premaddrfhd").Headers;
        // Each criterion is sent as its own header on the GET, next to the session id.
        Assert.Equal(("123", "N", "MAIN", State.SessionId), (headers["houseNumber"], headers["streetPrefix"], headers["streetName"], headers["sessionId"]));

        // Reset empties both the rendered results and the criteria kept in the application state.
        await Click(home.Find("button[type=reset]"));
        Assert.Empty(home.FindAll("td.clickable"));
        Assert.Null(State.SearchCriteriaInput.StreetName);
    }

    /// <summary>
    /// The rows trace the flags. Disallowed with a record found only warns. Disallowed with no
    /// record e-mails about an unknown user and warns. Allowed with isSendEmail e-mails and still
    /// audits and searches.
    /// </summary>
    [Theory]
    [InlineData(false, false, true, "GET tosquery/limit/fhd", "Exeeded Search Allow", null)]
    [InlineData(false, false, false, "GET tosquery/limit/fhd,POST MandrillSendEmail", "Unknown User", "Unknown User Searches Quota: " + Email + "-SUMMIT")]
    [InlineData(true, true, true, "GET tosquery/limit/fhd,POST MandrillSendEmail,POST audit,GET tosquery/premaddrfhd", null, "Transfer Service Portal Exceeded Search Limits: Summit Title Company")]
    public async Task The_search_limit_decides_warning_administrator_email_and_search(bool sendEmail, bool allow, bool recordFound, string routes, string? warning, string? subject)
    {
        // The host must exist before the search so the warning modal has somewhere to render.
        var host = RenderModalHost();
        var home = await Search(new SearchLimit { isSendEmail = sendEmail, isAllowSearch = allow, isRecordFound = recordFound });

        // Polled through re-renders until the recorded routes equal the expected list exactly,
        // order included.
        home.WaitForAssertion(() => Assert.Equal(routes.Split(','), Api.Routes));
        if (warning != null)
        {
            Assert.Equal("Warning", Modal(host).GetAttribute("data-modal-type"));
            Assert.Equal(warning, host.Find(".modal-title").TextContent);
        }
        if (subject != null)
        {
            Assert.Contains($"\"subject\":\"{subject}\"", Body("POST MandrillSendEmail"));
        }
    }

    [Fact]
    public async Task A_search_without_a_street_name_shows_the_validation_message_and_sends_nothing()
    {
        // An empty street name fails form validation, so not even the limit check is sent.
        var home = await Search(new SearchLimit { isAllowSearch = true }, streetName: "");

        Assert.Contains("Street Name is required.", home.Find(".validation-message").TextContent);
        Assert.Empty(Api.Calls);
    }
}

/// <summary>Job 6: opening a pending request from Home.</summary>
public class PendingRoutingTests : PortalTest
{
    /// <summary>
    /// Pending puts the business-date-plus-one that many days before the effective date. Flag N
    /// opens the not-processed page. Flag Y with 5 days opens the changeable page. Flag Y with 0,
    /// where the two dates are equal, opens the no-update page.
    /// </summary>
    [Theory]
    [InlineData("N", 5, "/pendingtransfernotprocess")]
    [InlineData("Y", 5, "/pendingtransfer")]
    [InlineData("Y", 0, "/pendingtransfernoupdate")]
    public async Task A_pending_row_opens_the_page_its_flag_and_effective_date_call_for(string flag, int daysAfterPlusOne, string page)
    {
        Api.Answer("GET tosquery/pending/fhd", new[] { Pending(flag, daysAfterPlusOne) });
        var home = RenderHome();

        await Click(home.Find("td.clickable"));

        // Single means the click causes exactly one navigation.
        Assert.Equal(page, Assert.Single(Nav.History).Uri);
        // The clicked row is kept in the application state for the page it opens.
        Assert.Equal("1000000002", State.SelectedPendingRequest.accountId);
    }
}
