/*
 * Walks the pending-transfer pages. Each test first clicks a pending row on Home through
 * OpenPendingRow, which leaves the chosen request in the application state and clears the recorded
 * calls. It then answers the account lookup and renders the page under test. The update and cancel
 * flows go through the page's e-mail modal and a Yes confirmation, then check the modal host's
 * type and body and the exact list and bodies of the requests sent. Failures are staged either for
 * a whole route with Fail or only for bodies holding a fragment with FailWhen. Error paths end in
 * navigation to /error or a Danger modal showing configured message Two.
 */
using BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer;
using BlazorBootstrap;
using Bunit;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>Job 7: a pending transfer that can still change.</summary>
public class PendingTransferTests : PortalTest
{
    [Fact]
    public async Task The_pending_transfer_shows_its_details_and_Update_Request_carries_them_to_pendingtransferupdate()
    {
        // Leaves the pending request, with its account and premise ids, in State for the page to
        // look up.
        await OpenPendingRow(Pending());
        Api.Answer("GET tosquery/account3", Account());

        var page = RenderLoaded<PendingTransferComponent>();

        // The ids sent are those of the clicked pending request, not the ones inside the account
        // answer.
        Assert.Equal(("2000000002", "1000000002"), (Api.Last("GET tosquery/account3").Headers["premId"], Api.Last("GET tosquery/account3").Headers["acctId"]));
        // With mail source PREM the cells come from the pendingPremise fields, and the nine-digit
        // postal 802031234 is shown split after five digits as 80203-1234.
        Assert.Equal(new[] { "12/18/2026", "PAT BUYER", "5 ELM ST", "DENVER", "CO", "80203-1234" }, page.Find("tbody tr").QuerySelectorAll("td").Select(td => td.TextContent));
        // Update Request copies the shown values into UpdateInputData before navigating, so the
        // update page starts from them.
        await Click(Button(page, "Update Request"));
        Assert.EndsWith("/pendingtransferupdate", Nav.Uri);
        var input = State.UpdateInputData;
        Assert.Equal(("12/18/2026", "PAT BUYER", "5 ELM ST", "DENVER", "CO", "80203-1234"), (input.TransferDate, input.Name, input.MailingAddress, input.MailingCity, input.MailingState, input.MailingPostal));
    }

    [Fact]
    public async Task A_failing_account_lookup_sends_the_user_to_error()
    {
        await OpenPendingRow(Pending());
        // Set after the row is opened, so only the page's own lookup gets the 500.
        Api.Fail("GET tosquery/account3");
        // The program's router leaves the page as it navigates, before the page's last re-render.
        Nav.LocationChanged += (_, _) => _ = DisposeComponentsAsync();

        // Plain Render, because the page navigates away instead of finishing its load.
        Render<PendingTransferComponent>();

        await Eventually(() => Assert.EndsWith("/error", Nav.Uri));
    }

    [Fact]
    public async Task An_account_without_a_premise_postal_code_still_shows_its_details()
    {
        await OpenPendingRow(Pending());
        var account = Account();
        account.pendingPremisePostal = null!;
        Api.Answer("GET tosquery/account3", account);

        var page = RenderLoaded<PendingTransferComponent>();

        // With a null postal the address cell ends after the state and its trailing space, and the
        // page does not leave /pendingtransfer.
        Assert.Contains("<td>5 ELM ST DENVER, CO </td>", page.Markup);
        Assert.EndsWith("/pendingtransfer", Nav.Uri);
    }
}

/// <summary>Job 8: updating a pending transfer.</summary>
public class UpdateTests : PortalTest
{
    /// <summary>From /pendingtransfer's Update Request: saves the form, gives the e-mail, answers Yes.</summary>
    private async Task<IRenderedComponent<ModalServiceHost>> SaveUpdate(string? newDate, string modalType = "Success")
    {
        // Goes through the changeable page first, so UpdateInputData holds the loaded values when
        // the update page renders.
        await OpenPendingRow(Pending());
        Api.Answer("GET tosquery/account3", Account());
        await Click(Button(RenderLoaded<PendingTransferComponent>(), "Update Request"));
        // From here on Routes lists only the save's requests.
        Api.Calls.Clear();
        var host = RenderModalHost();
        var page = RenderLoaded<PendingTransferUpdateComponent>();
        // With null the form is submitted exactly as it loaded.
        if (newDate != null)
        {
            await Type(page.Find("input.datepicker"), newDate);
        }
        // The selector skips the layout form and submits the update form, which opens the e-mail
        // modal.
        await Submit(page.Find("form:not(.form-layout)"));
        await Type(page.Find("#updateRequestModal input"), Email);
        await Submit(page.Find("#updateRequestModal form"));
        // Yes appears only after the e-mail form is submitted, so it is waited for before
        // clicking.
        page.WaitForAssertion(() => Button(page, "Yes"));
        await Click(Button(page, "Yes"));
        // Success or Danger is the host's single modal after the confirmation.
        Assert.Equal(modalType, Modal(host).GetAttribute("data-modal-type"));
        return host;
    }

    [Fact]
    public async Task A_new_date_moves_the_characteristic_and_sends_Update_and_Confirmation()
    {
        await SaveUpdate("12-21-2026");

        // A date change is a delete at the old date followed by an add at the new one, both on the
        // entity id that emailfhd returns rather than the pending premise id. The Update e-mail is
        // sent before the Confirmation e-mail.
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd", "POST premcharupdate", "POST premcharupdate", "POST MandrillSendEmail", "POST MandrillSendEmail" }, Api.Routes);
        Assert.Contains("\"action\":\"UPDATE\"", Body("POST audit"));
        // Effective dates go out as yyyy-MM-dd although the page shows MM/dd/yyyy.
        Assert.Contains("\"transactionType\":\"delete\",\"sessionId\":\"" + State.SessionId + "\",\"entityId\":\"2000000009\",\"type\":\"TRANOFSV\",\"effectiveDate\":\"2026-12-18\"", Body("POST premcharupdate"));
        Assert.Contains("\"transactionType\":\"add\",\"sessionId\":\"" + State.SessionId + "\",\"entityId\":\"2000000009\",\"type\":\"TRANOFSV\",\"effectiveDate\":\"2026-12-21\"", Body("POST premcharupdate", 1));
        Assert.Contains("\"confirmationEmailAddress\":\"" + Email + "\"", Body("POST MandrillSendEmail"));
        Assert.Contains("\"emailType\":\"Update\"", Body("POST MandrillSendEmail"));
        Assert.Contains("\"emailType\":\"Confirmation\"", Body("POST MandrillSendEmail", 1));
    }

    [Fact]
    public async Task An_unchanged_form_shows_success_without_any_call()
    {
        // Nothing changed, so Success shows although no request at all is sent, not even the
        // audit.
        await SaveUpdate(null);

        Assert.Empty(Api.Calls);
    }

    [Fact]
    public async Task A_failing_add_at_the_new_date_adds_the_old_date_back_and_shows_the_error()
    {
        // Only the add that carries the new date fails; the delete and the restoring add carry the
        // old date and succeed.
        Api.FailWhen("POST premcharupdate", "\"effectiveDate\":\"2026-12-21\"");

        await SaveUpdate("12-21-2026", "Danger");

        // The third premcharupdate puts the old date back, and no e-mail follows the failure.
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd", "POST premcharupdate", "POST premcharupdate", "POST premcharupdate" }, Api.Routes);
        // Index 2 is that restoring add, at the original effective date.
        Assert.Contains("\"transactionType\":\"add\",\"sessionId\":\"" + State.SessionId + "\",\"entityId\":\"2000000009\",\"type\":\"TRANOFSV\",\"effectiveDate\":\"2026-12-18\"", Body("POST premcharupdate", 2));
    }
}

/// <summary>Job 9: cancelling a pending transfer.</summary>
public class CancelTests : PortalTest
{
    /// <summary>From /pendingtransfer's Cancel Request: gives the e-mail, submits and answers Yes.</summary>
    private async Task<IRenderedComponent<ModalServiceHost>> CancelPending()
    {
        await OpenPendingRow(Pending());
        Api.Answer("GET tosquery/account3", Account());
        // The host is rendered before the page so the result modal has somewhere to appear.
        var host = RenderModalHost();
        var page = RenderLoaded<PendingTransferComponent>();
        // Cleared after the page loads, so the account lookup is not in Routes.
        Api.Calls.Clear();
        await Click(Button(page, "Cancel Request"));
        await Type(page.Find("#cancelRequestModal input"), Email);
        await Submit(page.Find("#cancelRequestModal form"));
        page.WaitForAssertion(() => Button(page, "Yes"));
        await Click(Button(page, "Yes"));
        // Waits until the host shows its single result modal.
        Modal(host);
        return host;
    }

    [Fact]
    public async Task A_confirmed_cancel_audits_deletes_the_characteristic_sends_Cancellation_and_Confirmation_and_goes_home()
    {
        var host = await CancelPending();

        Assert.Equal("Success", Modal(host).GetAttribute("data-modal-type"));
        // A cancel sends one delete and no add, then the Cancellation and Confirmation e-mails in
        // that order.
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd", "POST premcharupdate", "POST MandrillSendEmail", "POST MandrillSendEmail" }, Api.Routes);
        Assert.Contains("\"action\":\"CANCEL\"", Body("POST audit"));
        Assert.Contains("\"transactionType\":\"delete\",\"sessionId\":\"" + State.SessionId + "\",\"entityId\":\"2000000009\",\"type\":\"TRANOFSV\",\"effectiveDate\":\"2026-12-18\"", Body("POST premcharupdate"));
        Assert.Contains("\"emailType\":\"Cancellation\"", Body("POST MandrillSendEmail"));
        Assert.Contains("\"emailType\":\"Confirmation\"", Body("POST MandrillSendEmail", 1));
        Assert.Contains("\"confirmationEmailAddress\":\"" + Email + "\"", Body("POST MandrillSendEmail", 1));
        await Click(Button(host, "Close"));
        // Closing the success modal sends the user to the site root.
        Assert.Equal("http://localhost/", Nav.Uri);
    }

    [Fact]
    public async Task A_failing_step_stops_the_cancel_and_shows_the_configured_error_message_Two()
    {
        // With the e-mail lookup failing, the cancel stops after the audit: no characteristic
        // delete and no e-mail are sent.
        Api.Fail("GET tosquery/emailfhd");

        var host = await CancelPending();

        Assert.Equal("Danger", Modal(host).GetAttribute("data-modal-type"));
        Assert.Equal("Error two", host.Find(".modal-body").TextContent);
        Assert.Equal(new[] { "POST audit", "GET tosquery/emailfhd" }, Api.Routes);
    }
}

/// <summary>Job 10: a pending transfer not processed yet.</summary>
public class NotProcessTests : PortalTest
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task The_page_builds_the_address_from_the_request_and_offers_Cancel_Request_only_when_active(bool cancelActive)
    {
        // Flag N is the request for this page, and cancelActive decides whether the page shows its
        // own Cancel Request button.
        await OpenPendingRow(Pending("N", cancelActive: cancelActive));
        var account = Account();
        // With an empty mail source the address is built from the pending request, whose postal is
        // the five-digit 80203 and not the account's nine-digit one.
        account.pendingMailSource = "";
        Api.Answer("GET tosquery/account3", account);

        var page = RenderLoaded<PendingTransferNotProcessComponent>();

        Assert.Contains("<td>5 ELM ST DENVER, CO 80203</td>", page.Markup);
        // The cancel modal's own submit button is always there.
        Assert.Equal(cancelActive ? 2 : 1, page.FindAll("button").Count(b => b.TextContent == "Cancel Request"));
    }

    [Fact]
    public async Task A_failing_account_lookup_shows_the_error_modal_with_message_Two()
    {
        await OpenPendingRow(Pending("N"));
        Api.Fail("GET tosquery/account3");
        var host = RenderModalHost();

        // RenderLoaded still returns, because the loading card goes away after the failed lookup.
        RenderLoaded<PendingTransferNotProcessComponent>();

        Assert.Equal("Danger", Modal(host).GetAttribute("data-modal-type"));
        Assert.Equal("Error two", host.Find(".modal-body").TextContent);
    }
}

/// <summary>Job 11: a pending transfer too late to change.</summary>
public class NoUpdateTests : PortalTest
{
    [Fact]
    public async Task The_page_shows_the_notice_details_and_account()
    {
        // Flag Y with 0 days is the request that routes to this page.
        await OpenPendingRow(Pending("Y", 0));
        Api.Answer("GET tosquery/account3", Account());

        var page = RenderLoaded<PendingTransferNoUpdateComponent>();

        Assert.Contains("Transfer is currently pending", page.Markup);
        // This page's details row has only three cells: date, name and mailing address.
        Assert.Equal(new[] { "12/18/2026", "PAT BUYER", "5 ELM ST" }, page.Find("tbody tr").QuerySelectorAll("td").Select(td => td.TextContent));
        // The account's 45.1 is shown as $45.10 under the en-US culture that PortalTest sets.
        Assert.Contains("<td>$45.10</td>", page.Markup);
    }

    [Fact]
    public async Task A_failing_account_lookup_shows_the_error_modal_with_message_Two()
    {
        await OpenPendingRow(Pending("Y", 0));
        Api.Fail("GET tosquery/account3");
        var host = RenderModalHost();

        // Plain Render, because the error modal is checked before waiting for the page's markup.
        var page = Render<PendingTransferNoUpdateComponent>();

        Assert.Equal("Danger", Modal(host).GetAttribute("data-modal-type"));
        Assert.Equal("Error two", host.Find(".modal-body").TextContent);
        page.WaitForAssertion(() => Assert.Contains("Pending Transfer of Service Information", page.Markup)); // still renders after the error
    }
}
