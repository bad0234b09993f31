/*
 * Shows a read-only page for the pending transfer of service picked in
 * ApplicationState.SelectedPendingRequest. On the first render, OnAfterRenderAsync calls
 * PopulateDataFields, which uses GetAccountData to fetch the account by GET from
 * "tosquery/account3", sending premise, account and session ids as headers. It then formats the
 * amounts as currency and fills _propertyAddress. A loading card shows until that finishes, and
 * also after a failure, which is logged and shown in an error modal. Once the data is loaded, the
 * page shows a fixed notice, a one-row table of the pending request, AccountInformation and a Back
 * button.
 */
using BlazorBootstrap;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;
using BELMEZA.TOS.Web.RCL.Components.Home.Shared;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer
{
    /// <summary>
    /// The class is not partial, so Logger, ApplicationState, ModalService, HttpClientFactory,
    /// Navigation, _isLoading and SetNavLinkToActive must come from PageComponentBase or its
    /// ancestors.
    /// </summary>
    public class PendingTransferNoUpdateComponent : PageComponentBase
    {
        /// <summary>
        /// Holds the fetched account, and stays null until a load succeeds. PopulateDataFields
        /// overwrites its amount fields with currency strings and may replace pendingDate, so later
        /// readers see the display values, not the API values.
        /// </summary>
        private AccountDetail _premise;
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<BELMEZA.TOS.Shared.RCL.Shared.Chrome.PageTitleBox>(0);
            __builder.AddAttribute(1, "TitleHeading", "Pending Transfer of Service Information");
            __builder.CloseComponent();
            // The loading card shows until OnAfterRenderAsync finishes; after a failed load _premise
            // is still null, so the card stays under the error modal.
            if (_isLoading || _premise == null)
            {
                __builder.OpenComponent<LoadingIndicatorCard>(2);
                __builder.CloseComponent();
            }
            else
            {
                __builder.AddMarkupContent(3, "<div class=\"row\"><div class=\"col\"><div class=\"card\"><div class=\"card-body\"><h4 class=\"header-title\">Account Message</h4>\r\n                    <p class=\"text-muted font-14 mb-3\"></p>\r\n                    <div class=\"alert alert-danger\" role=\"alert\">\r\n                        Transfer is currently pending and will be processed within 2-5 business days of the submittal date, depending on request volume. Changes can be made up to the day prior to the final read date. If further assistance is needed, please contact customer care at <a href=\"mailto:customercare@utility.example\">customercare@utility.example</a> or 555-555-0100, Mon – Fri 7:30 a.m. – 5:30 p.m.\r\n                    </div></div></div></div></div>");
                // The numbers passed to the builder calls are fixed sequence ids for Blazor's
                // diffing. They must stay unique and constant within this method.
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "row");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "col");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "card");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "card-body");
                __builder.AddMarkupContent(12, "<h4 class=\"header-title\">Pending Request Details</h4>\r\n                    <p class=\"text-muted font-14 mb-3\"></p>\r\n                    ");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "table-responsive");
                __builder.OpenElement(15, "table");
                __builder.AddAttribute(16, "class", "table mb-0");
                __builder.AddMarkupContent(17, "<thead class=\"table-light\"><tr><th>Transfer Date</th>\r\n                                    <th>Name</th>\r\n                                    <th>Mailing Address</th></tr></thead>\r\n                            ");
                __builder.OpenElement(18, "tbody");
                __builder.OpenElement(19, "tr");
                __builder.OpenElement(20, "td");
                // _premise is set only by PopulateDataFields after the first render.
                __builder.AddContent(21, _premise.pendingDate);
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n                                    ");
                __builder.OpenElement(23, "td");
                __builder.AddContent(24, _premise.pendingName);
                __builder.CloseElement();
                // Picks the mailing address column. A pendingMailSource of "PREM" in any letter
                // case shows pendingPremiseMail; any other value shows pendingPersonMail.
                if (_premise.pendingMailSource.ToUpper().CompareTo("PREM") == 0)
                {
                    __builder.OpenElement(25, "td");
                    __builder.AddContent(26, _premise.pendingPremiseMail);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(27, "td");
                    __builder.AddContent(28, _premise.pendingPersonMail);
                    __builder.CloseElement();
                }
                // These eight calls close tr, tbody, table, the table-responsive div and the four
                // card and row divs, in the reverse of the order they were opened.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // AccountInformation gets the same _premise and _propertyAddress objects that
                // PopulateDataFields filled. It therefore sees the formatted amounts and the ZIP+4
                // postal code.
                __builder.OpenComponent<AccountInformation>(29);
                __builder.AddAttribute(30, "Premise", _premise);
                __builder.AddAttribute(31, "PropertyAddress", _propertyAddress);
                __builder.CloseComponent();
                __builder.OpenElement(32, "div");
                __builder.AddAttribute(33, "class", "mb-3");
                __builder.OpenElement(34, "button");
                __builder.AddAttribute(35, "type", "button");
                __builder.AddAttribute(36, "class", "btn btn-secondary");
                __builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackClicked));
                __builder.AddContent(38, "Back");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        /// <summary>
        /// Loading runs only on the first render, so the StateHasChanged in finally does not start
        /// it again. Blazor does not re-render after OnAfterRenderAsync by itself, so the finally
        /// block clears _isLoading and asks for a render on success and on failure alike.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // This runs before the data load, so an exception here also skips loading and
                    // goes straight to the error modal.
                    await SetNavLinkToActive("homeNavLink");
                    await PopulateDataFields();
                }
                catch (Exception ex)
                {
                    // The exception is logged in full, but the user sees only the configured
                    // message, not the exception or response text.
                    Logger.LogError(ex, ex.Message);
                    ModalOption modalOption = new ModalOption
                    {
                        Title = "Error",
                        Message = ApplicationState.ErrorConfiguration.Message.Two,
                        Type = ModalType.Danger,
                        Size = ModalSize.Small,
                        IsVerticallyCentered = true
                    };
                    await ModalService.ShowAsync(modalOption);
                }
                finally
                {
                    _isLoading = false;
                    StateHasChanged();
                }
            }
        }

        private void HandleBackClicked()
        {
            Navigation.NavigateTo("/", false, false);
        }

        /// <summary>
        /// Each amount is parsed with Decimal.Parse under the current culture and reformatted with
        /// "C". For example, "1234.5" becomes "$1,234.50" under en-US. Null or empty amounts are
        /// left as they are. A value that does not parse throws FormatException, which
        /// OnAfterRenderAsync catches.
        /// </summary>
        protected async Task PopulateDataFields()
        {
            _premise = await GetAccountData();
            _premise.currentAmount = !string.IsNullOrEmpty(_premise.currentAmount) ? Decimal.Parse(_premise.currentAmount).ToString("C") : _premise.currentAmount;
            _premise.lastBillAmount = !string.IsNullOrEmpty(_premise.lastBillAmount) ? Decimal.Parse(_premise.lastBillAmount).ToString("C") : _premise.lastBillAmount;
            _premise.highestAmount = !string.IsNullOrEmpty(_premise.highestAmount) ? Decimal.Parse(_premise.highestAmount).ToString("C") : _premise.highestAmount;
            _propertyAddress.addressLine1 = _premise.pendingPremiseMail;
            _propertyAddress.city = _premise.pendingPremiseCity;
            // A postal code that is exactly nine characters after trimming becomes ZIP+4, e.g.
            // "123456789" becomes "12345-6789". Any other length, or no postal code, is kept as it
            // came.
            _propertyAddress.postal = !string.IsNullOrEmpty(_premise.pendingPremisePostal) && _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal;
            // numberUnits is trimmed only for the emptiness test; a non-blank value is stored
            // untrimmed. A value that is all spaces becomes string.Empty.
            _propertyAddress.unit = !string.IsNullOrEmpty(_premise.numberUnits.Trim()) ? _premise.numberUnits : string.Empty;
            // The API's pendingDate is replaced by the selected request's effectiveDate only when
            // both are non-empty. Otherwise the API value stays as it is.
            if (!string.IsNullOrEmpty(_premise.pendingDate) && !string.IsNullOrEmpty(ApplicationState.SelectedPendingRequest.effectiveDate))
            {
                _premise.pendingDate = ApplicationState.SelectedPendingRequest.effectiveDate;
            }
        }

        /// <summary>
        /// The ids are taken from ApplicationState.SelectedPendingRequest and sent as request
        /// headers, not in the URL. Any non-success status throws an Exception whose message is the
        /// response body, and the caller's catch handles it. On success the JSON body is
        /// deserialized into an AccountDetail.
        /// </summary>
        protected async Task<AccountDetail> GetAccountData()
        {
            var accountNumber = ApplicationState.SelectedPendingRequest.accountId;
            var premiseId = ApplicationState.SelectedPendingRequest.premiseId;

            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

            var message = new HttpRequestMessage(HttpMethod.Get, "tosquery/account3");
            message.Headers.Add("premId", premiseId);
            message.Headers.Add("acctId", accountNumber);
            message.Headers.Add("sessionId", ApplicationState.SessionId);

            var response = await httpClient.SendAsync(message);
            AccountDetail account;
            if (response.IsSuccessStatusCode)
            {
                account = await response.Content.ReadFromJsonAsync<AccountDetail>();
            }
            else
            {
                throw new Exception(await response.Content.ReadAsStringAsync());
            }

            return account;
        }
        /// <summary>
        /// Created once with the component and changed in place by PopulateDataFields. No new
        /// instance is assigned, so AccountInformation keeps receiving the same object.
        /// </summary>
        private PropertyAddress _propertyAddress = new PropertyAddress();
    }
}
