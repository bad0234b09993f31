/*
 * Drives the current-service-information page and the process-transfer form through bUnit on the
 * PortalTest base. That base supplies the fake Api, shared State, a navigation record and helpers
 * such as OpenSearchResult, Click, Type and Modal. Tests either open a search result or seed State
 * directly, then render a component alongside a modal host and fire DOM events. They then check
 * the recorded API routes, request headers and JSON bodies, the modal's data-modal-type and where
 * navigation ended.
 */
using AngleSharp.Dom;
using BELMEZA.TOS.Web.RCL.Components.Home.CurrentServiceInformation;
using BELMEZA.TOS.Web.RCL.Components.Home.ProcessTransfer;
using Bunit;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>Job 4: current service information.</summary>
public class CurrentServiceInformationTests : PortalTest
{
    [Fact]
    public async Task A_search_result_shows_the_account_with_currency_amounts_and_Continue_goes_to_processtransfer()
    {
        await OpenSearchResult();
        // The account lookup for the selected result carries the premise and account ids as
        // request headers.
        var headers = Api.Last("GET tosquery/account3").Headers;
        Assert.Equal(("2000000001", "1000000001"), (headers["premId"], headers["acctId"]));

        var page = Render<CurrentServiceInformationComponent>();
        Assert.Contains("<td>$45.10</td>", page.Markup);
        Assert.Contains("<td>$1,234.50</td>", page.Markup);
        Assert.Contains("<td>123 N MAIN ST DENVER, CO 80202</td>", page.Markup);
        await Click(Button(page, "Continue Service Transfer"));
        Assert.EndsWith("/processtransfer", Nav.Uri);
    }

    [Fact]
    public void A_premise_without_services_shows_the_not_eligible_message_and_modal_and_no_Continue()
    {
        // The premise is selected but its property address is empty, which is the setup this test
        // uses for a premise without services.
        State.SelectedPremise = Account();
        State.SelectedPropertyAddress = new();
        // The modal host is rendered on its own, and Modal(host) reads the dialog the page raises
        // through it.
        var host = RenderModalHost();

        var page = Render<CurrentServiceInformationComponent>();

        Assert.Contains("NOT eligible", page.Find(".alert-danger").TextContent);
        Assert.Equal("Danger", Modal(host).GetAttribute("data-modal-type"));
        Assert.DoesNotContain("Continue", page.Markup);
    }

    [Fact]
    public void Visited_with_no_premise_selected_the_page_keeps_its_loading_card()
    {
        var page = Render<CurrentServiceInformationComponent>();

        // WaitForAssertion retries as renders occur; with no premise selected, the loading text
        // must still be there.
        page.WaitForAssertion(() => Assert.Contains("Loading...", page.Markup));
    }

    [Fact]
    public async Task A_failing_account_lookup_on_a_search_result_shows_the_error_modal_and_stays_home()
    {
        State.SearchPremiseResults = new() { SearchRow };
        // The account lookup for the single search row is made to fail.
        Api.Fail("GET tosquery/account3");
        var host = RenderModalHost();
        var home = RenderHome();

        await Click(home.Find("td.clickable"));

        Assert.Equal("Danger", Modal(host).GetAttribute("data-modal-type"));
        Assert.Equal("Error two", host.Find(".modal-body").TextContent);
        // An empty history shows the click caused no navigation.
        Assert.Empty(Nav.History);
    }
}

/// <summary>Job 5: the new transfer request.</summary>
public class ProcessTransferTests : PortalTest
{
    /// <summary>Fills the form as a user does, submits it, answers Yes and waits for the closing modal.</summary>
    private async Task<IRenderedComponent<BlazorBootstrap.ModalServiceHost>> SubmitTransfer(string delivery, string date)
    {
        await OpenSearchResult();
        // Clears the calls made while opening the search result, so route checks in callers cover
        // only the submission.
        Api.Calls.Clear();
        var host = RenderModalHost();
        var page = Render<ProcessTransferComponent>();
        IElement Input(string placeholder) => page.Find($"input[placeholder='{placeholder}']");
        // Finds the single select that holds an option with the given value; Single throws if none
        // or several match.
        IElement Select(string option) => page.FindAll("select").Single(s => s.QuerySelector($"option[value='{option}']") != null);

        await Type(Select("1"), "0");
        await Type(page.Find("input.datepicker"), date);
        await Type(Input("eg: JOHN DOE"), "PAT BUYER");
        await Type(Input("eg: JANE DOE"), "PAT SELLER");
        await page.Find("input[type=checkbox]").ChangeAsync(new ChangeEventArgs { Value = true });
        await Type(Input("eg: JOHN SMITH"), "Casey Closer");
        await Type(Input("eg: someone@titlecompany.example"), Email);
        await Type(Select("Email"), delivery);
        // Email delivery adds one typed address to the recipient list. Any other choice picks a
        // known mailing address whose option value packs line, city, state and zip separated by
        // pipes.
        if (delivery == "Email")
        {
            await Type(page.Find("input[type=email]"), "buyer@example.com");
            await Click(Button(page, "Add"));
        }
        else
        {
            await Type(Select("9 OAK AVE|BOULDER|CO|80301"), "9 OAK AVE|BOULDER|CO|80301");
        }
        await Submit(page.Find("form"));
        // Submitting first asks for confirmation, and the wait lasts until a Yes button has
        // rendered.
        page.WaitForAssertion(() => Button(page, "Yes"));
        await Click(Button(page, "Yes"));
        // Returns only once the closing modal is present in the host.
        Modal(host);
        return host;
    }

    [Fact]
    public async Task A_confirmed_request_audits_NEW_adds_the_characteristic_sends_New_and_Confirmation_and_goes_home()
    {
        var host = await SubmitTransfer("Email", "12-18-2026");

        Assert.Equal("Success", Modal(host).GetAttribute("data-modal-type"));
        // One audit, one lookup, one characteristic update and two emails, in this exact sequence.
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd", "POST premcharupdate", "POST MandrillSendEmail", "POST MandrillSendEmail" }, Api.Routes);
        Assert.Contains("\"action\":\"NEW\"", Body("POST audit"));
        Assert.Equal(("2000000001", "1000000001"), (Api.Last("GET tosquery/emailfhd").Headers["premId"], Api.Last("GET tosquery/emailfhd").Headers["acctId"]));
        // The date typed as 12-18-2026 is sent as effectiveDate 2026-12-18, together with the
        // session id from State.
        Assert.Contains("\"transactionType\":\"add\",\"sessionId\":\"" + State.SessionId + "\",\"entityId\":\"2000000009\",\"type\":\"TRANOFSV\",\"effectiveDate\":\"2026-12-18\"", Body("POST premcharupdate"));
        Assert.Contains("\"finalEmailAddresses\":[\"buyer@example.com\"]", Body("POST MandrillSendEmail"));
        Assert.Contains("\"emailType\":\"New\"", Body("POST MandrillSendEmail"));
        // Index 1 reads the body of the second email call.
        Assert.Contains("\"emailType\":\"Confirmation\"", Body("POST MandrillSendEmail", 1));
        await Click(Button(host, "Close"));
        Assert.Equal("http://localhost/", Nav.Uri);
    }

    [Fact]
    public async Task A_postal_final_bill_sends_the_chosen_known_address_in_the_New_email()
    {
        await SubmitTransfer("Postal", "12-18-2026");

        Assert.Contains("\"finalBillDeliveryOptions\":\"Postal\"", Body("POST MandrillSendEmail"));
        // The chosen option 9 OAK AVE|BOULDER|CO|80301 is split into addressLine1, city, state and
        // zipCode, with unit left empty.
        Assert.Contains("\"finalBillMailingAddressData\":{\"addressLine1\":\"9 OAK AVE\",\"unit\":\"\",\"city\":\"BOULDER\",\"state\":\"CO\",\"zipCode\":\"80301\"", Body("POST MandrillSendEmail"));
    }

    [Fact]
    public async Task An_empty_start_date_skips_premcharupdate_but_sends_the_emails()
    {
        var host = await SubmitTransfer("Email", "");

        Assert.Equal("Success", Modal(host).GetAttribute("data-modal-type"));
        // With no date the characteristic update is left out, while the audit, the lookup and both
        // emails still run.
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd", "POST MandrillSendEmail", "POST MandrillSendEmail" }, Api.Routes);
    }
}
