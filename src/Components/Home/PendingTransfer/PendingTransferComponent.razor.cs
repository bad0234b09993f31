/*
 * Shows the details of one pending transfer request, chosen through
 * ApplicationState.SelectedPendingRequest, and lets the user go on to update it, open a cancel
 * dialog or go back. The page first renders a loading card. After the first render,
 * OnAfterRenderAsync calls PopulateDataFields, which fetches the account through GetAccountData,
 * formats the amounts and the property address, and writes the results into ApplicationState.
 * BuildRenderTree then draws a one-row table from the _premise fields, using the premise or the
 * person mailing fields depending on pendingMailSource. HandleUpdateRequestClicked makes the same
 * choice to fill ApplicationState.UpdateInputData before it navigates to the update page.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Shared.Models.Input;
using System.Net.Http.Json;
using BELMEZA.TOS.Shared.Extensions;
using BlazorBootstrap;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer
{
    public class PendingTransferComponent : PageComponentBase
    {

        /// <summary>
        /// Email address last passed back by the cancel modal's OnChangedCallback.
        /// </summary>
        private string _confirmEmailAddress;
        ConfirmDialog dialog;
        /// <summary>
        /// Starts as an empty instance and is replaced in PopulateDataFields by the account fetched
        /// for the selected request.
        /// </summary>
        AccountDetail _premise = new AccountDetail();
        /// <summary>
        /// Passed to AccountInformation and stored in ApplicationState; PopulateDataFields fills
        /// its fields in place rather than replacing the object.
        /// </summary>
        PropertyAddress _propertyAddress = new PropertyAddress();
        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it stays null until the non-loading
        /// branch has rendered once.
        /// </summary>
        private CancelRequestComponentModal _cancelRequestModal { get; set; }
        /// <summary>
        /// True while HandleCancelRequestClicked runs; it selects the disabled Cancel Request
        /// button in the render.
        /// </summary>
        private bool _isCancelling;

        /// <summary>
        /// Sequence numbers are fixed per call site, and each branch uses its own numbers, so the
        /// renderer's diff can match frames between renders. Any new element needs a number not
        /// used elsewhere in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<BELMEZA.TOS.Shared.RCL.Shared.Chrome.PageTitleBox>(0);
            __builder.AddAttribute(1, "TitleHeading", "Pending Transfer of Service Information");
            __builder.CloseComponent();
            // OnAfterRenderAsync clears _isLoading in its finally block, so this card shows until
            // the first load ends, whether or not the load worked.
            if (_isLoading)
            {
                __builder.OpenComponent<BELMEZA.TOS.Web.RCL.Components.Home.Shared.LoadingIndicatorCard>(2);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "row");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "col");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "card");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "card-body");
                __builder.AddMarkupContent(11, "<h4 class=\"header-title\">Pending Request Details</h4>\r\n                    <p class=\"text-muted font-14 mb-3\"></p>\r\n                    ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "table-responsive");
                __builder.OpenElement(14, "table");
                __builder.AddAttribute(15, "class", "table mb-0");
                __builder.AddMarkupContent(16, "<thead class=\"table-light\"><tr><th>Transfer Date</th>\r\n                                    <th>Name</th>\r\n                                    <th>Mailing Address</th>\r\n                                    <th>City</th>\r\n                                    <th>State</th>\r\n                                    <th>Postal</th></tr></thead>\r\n                            ");
                __builder.OpenElement(17, "tbody");
                __builder.OpenElement(18, "tr");
                __builder.OpenElement(19, "td");
                __builder.AddContent(20, _premise.pendingDate);
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\r\n                                    ");
                __builder.OpenElement(22, "td");
                __builder.AddContent(23, _premise.pendingName);
                __builder.CloseElement();
                // A mail source of PREM in any casing uses the premise mailing fields, with the
                // state fixed to CO. Any other value uses the person fields, including their
                // state. HandleUpdateRequestClicked makes the same choice, so the two must be
                // changed together.
                if (_premise.pendingMailSource.ToUpper().CompareTo("PREM") == 0)
                {
                    __builder.OpenElement(24, "td");
                    __builder.AddContent(25, _premise.pendingPremiseMail);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(26, "\r\n                                        ");
                    __builder.OpenElement(27, "td");
                    __builder.AddContent(28, _premise.pendingPremiseCity);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(29, "\r\n                                        ");
                    __builder.AddMarkupContent(30, "<td>CO</td>\r\n                                        ");
                    __builder.OpenElement(31, "td");
                    // A postal code that is 9 characters after trimming is split as ZIP+4, so
                    // "123456789" becomes "12345-6789". Other lengths are shown as stored, without
                    // trimming, and null or empty shows nothing.
                    __builder.AddContent(32, !String.IsNullOrEmpty(_premise.pendingPremisePostal) ? _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal : string.Empty);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(33, "td");
                    __builder.AddContent(34, _premise.pendingPersonMail);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(35, "\r\n                                        ");
                    __builder.OpenElement(36, "td");
                    __builder.AddContent(37, _premise.pendingPersonCity);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                                        ");
                    __builder.OpenElement(39, "td");
                    __builder.AddContent(40, _premise.pendingPersonState);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(41, "\r\n                                        ");
                    __builder.OpenElement(42, "td");
                    // Applies the same ZIP+4 split to the person postal code.
                    __builder.AddContent(43, !String.IsNullOrEmpty(_premise.pendingPersonPostal) ? _premise.pendingPersonPostal.Trim().Length == 9 ? _premise.pendingPersonPostal.Trim().Substring(0, 5) + "-" + _premise.pendingPersonPostal.Trim().Substring(5, 4) : _premise.pendingPersonPostal : string.Empty);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\r\n                                ");
                __builder.OpenElement(45, "tr");
                __builder.OpenElement(46, "td");
                __builder.AddAttribute(47, "colspan", "6");
                __builder.AddAttribute(48, "class", "text-right");
                __builder.OpenElement(49, "button");
                __builder.AddAttribute(50, "type", "button");
                __builder.AddAttribute(51, "class", "btn btn-primary");
                __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpdateRequestClicked));
                __builder.AddContent(53, "Update Request");
                __builder.CloseElement();
                // While the flag is set, the disabled variant is plain markup with no click
                // handler, so it cannot start a second open.
                if (_isCancelling)
                {
                    __builder.AddMarkupContent(54, "<button type=\"button\" class=\"btn btn-secondary disabled\" style=\"margin-left:6px;\">Cancel Request...</button>");
                }
                else
                {
                    __builder.OpenElement(55, "button");
                    __builder.AddAttribute(56, "type", "button");
                    __builder.AddAttribute(57, "class", "btn btn-secondary");
                    __builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelRequestClicked));
                    __builder.AddAttribute(59, "style", "margin-left:6px;");
                    __builder.AddContent(60, "Cancel Request");
                    __builder.CloseElement();
                }
                // These nine closes unwind, in order: the button cell, its row, tbody, table, the
                // table-responsive div, and the card-body, card, col and row divs.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // Gets the same _premise and _propertyAddress objects, so the values formatted in
                // PopulateDataFields show here.
                __builder.OpenComponent<BELMEZA.TOS.Web.RCL.Components.Home.Shared.AccountInformation>(61);
                __builder.AddAttribute(62, "Premise", this._premise);
                __builder.AddAttribute(63, "PropertyAddress", this._propertyAddress);
                __builder.CloseComponent();
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "mb-3");
                __builder.OpenElement(66, "button");
                __builder.AddAttribute(67, "type", "button");
                __builder.AddAttribute(68, "class", "btn btn-secondary");
                __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackClicked));
                __builder.AddContent(70, "Back");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(71, "\r\n    ");
                __builder.OpenComponent<ConfirmDialog>(72);
                __builder.AddComponentReferenceCapture(73, value => { this.dialog = (ConfirmDialog)value; });
                __builder.CloseComponent();
                __builder.AddMarkupContent(74, "\r\n    ");
                // The modal reports back by passing a string to OnChangedCallback, which
                // OnModalAfterCancelled handles. The captured reference is used for Open and
                // Close.
                __builder.OpenComponent<CancelRequestComponentModal>(75);
                __builder.AddAttribute(76, "OnChangedCallback", EventCallback.Factory.Create<string>(this, OnModalAfterCancelled));
                __builder.AddComponentReferenceCapture(77, value => { this._cancelRequestModal = (CancelRequestComponentModal)value; });
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// Loading runs after the first render, so the loading card stays on screen during the HTTP
        /// call. A failure while marking the nav link or loading data is logged and sends the user
        /// to /error. The finally still clears _isLoading and re-renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {

                try
                {
                    await SetNavLinkToActive("homeNavLink");
                    await this.PopulateDataFields();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, ex.Message);
                    Navigation.NavigateTo("/error", false);
                }
                finally
                {
                    _isLoading = false;
                    this.StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Keeps the email address that CancelRequestComponentModal passes in, then closes the
        /// modal.
        /// </summary>
        private void OnModalAfterCancelled(string emailAddress)
        {
            _confirmEmailAddress = emailAddress;
            _cancelRequestModal.Close();
        }

        /// <summary>
        /// The defaults give the state CO for the premise source; the person branch replaces it
        /// with the person's state.
        /// </summary>
        private void HandleUpdateRequestClicked()
        {
            string mailingAddress = "";
            string mailingCity = "";
            string mailingState = "CO";
            string mailingPostal = "";

            // Uses the same PREM test and ZIP+4 split as the table, so the form opens with the
            // values the user just saw.
            if (_premise.pendingMailSource.ToUpper().CompareTo("PREM") == 0)
            {
                mailingAddress = _premise.pendingPremiseMail;
                mailingCity = _premise.pendingPremiseCity;
                mailingPostal = !String.IsNullOrEmpty(_premise.pendingPremisePostal) ? _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal : string.Empty;
            }
            else
            {
                mailingAddress = _premise.pendingPersonMail;
                mailingCity = _premise.pendingPersonCity;
                mailingState = _premise.pendingPersonState;
                mailingPostal = !String.IsNullOrEmpty(_premise.pendingPersonPostal) ? _premise.pendingPersonPostal.Trim().Length == 9 ? _premise.pendingPersonPostal.Trim().Substring(0, 5) + "-" + _premise.pendingPersonPostal.Trim().Substring(5, 4) : _premise.pendingPersonPostal : string.Empty;
            }

            // TransferDate prefers the selected request's effectiveDate and falls back to
            // pendingDate. PopulateDataFields has already copied a non-empty effectiveDate into
            // pendingDate, so after loading both paths give the same date. The form data goes into
            // ApplicationState before navigation so that it outlives this component.
            ApplicationState.UpdateInputData = new UpdateFormInput()
            {
                TransferDate = !String.IsNullOrEmpty(ApplicationState.SelectedPendingRequest.effectiveDate) ? ApplicationState.SelectedPendingRequest.effectiveDate : _premise.pendingDate,
                Name = _premise.pendingName,
                MailingAddress = mailingAddress,
                MailingCity = mailingCity,
                MailingState = mailingState,
                MailingPostal = mailingPostal
            };


            Navigation.NavigateTo("/pendingtransferupdate");
        }

        /// <summary>
        /// Goes back to the root route and keeps no state from this page.
        /// </summary>
        private void HandleBackClicked()
        {
            Navigation.NavigateTo("/");
        }

        /// <summary>
        /// An async void event handler. Exceptions from Open are logged and shown in an error modal
        /// instead of escaping. The finally clears _isCancelling and re-renders once Open returns
        /// or the error modal has been awaited.
        /// </summary>
        private async void HandleCancelRequestClicked()
        {
            try
            {
                _isCancelling = true;
                _cancelRequestModal.Open();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                var options = new ModalOption()
                {
                    Title = "Error",
                    Message = ApplicationState.ErrorConfiguration.Message.Two,
                    Type = ModalType.Danger,
                    Size = ModalSize.Regular,
                    IsVerticallyCentered = true

                };
                await ModalService.ShowAsync(options);
            }
            finally
            {
                _isCancelling = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// The order of steps matters. The amounts are formatted once on the fetched object, the
        /// address fields are derived from it, and only then is the result stored in
        /// ApplicationState.
        /// </summary>
        protected async Task PopulateDataFields()
        {
            _premise = await GetAccountData();

            // Each non-empty amount is parsed as a decimal and formatted as currency for the
            // current culture; for example, "1234.5" becomes "$1,234.50" under en-US. A value that
            // does not parse throws, and OnAfterRenderAsync turns that into the /error redirect.
            // Null or empty values are kept as they are.
            _premise.currentAmount = !String.IsNullOrEmpty(_premise.currentAmount) ? decimal.Parse(_premise.currentAmount).ToString("C") : _premise.currentAmount;
            _premise.lastBillAmount = !String.IsNullOrEmpty(_premise.lastBillAmount) ? decimal.Parse(_premise.lastBillAmount).ToString("C") : _premise.lastBillAmount;
            _premise.highestAmount = !String.IsNullOrEmpty(_premise.highestAmount) ? decimal.Parse(_premise.highestAmount).ToString("C") : _premise.highestAmount;

            _propertyAddress.addressLine1 = _premise.pendingPremiseMail;
            _propertyAddress.city = _premise.pendingPremiseCity;
            // As in the table, a null or empty pendingPremisePostal is kept as it is.
            _propertyAddress.postal = !String.IsNullOrEmpty(_premise.pendingPremisePostal) && _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal;
            // A null or empty numberUnits becomes an empty string.
            _propertyAddress.unit = !String.IsNullOrEmpty(_premise.numberUnits) ? _premise.numberUnits : string.Empty;
            // For example, "100 Main St", "Town" and "123456789" give "100 Main St Town, CO
            // 12345-6789"; the state is always the fixed text CO.
            _premise.PremiseFullAddress = $"{_propertyAddress.addressLine1} {_propertyAddress.city}, CO {_propertyAddress.postal}";

            // The request's effectiveDate overrides the pendingDate from the account data, so the
            // table shows the request's date when it has one.
            if (!String.IsNullOrEmpty(ApplicationState.SelectedPendingRequest.effectiveDate))
            {
                _premise.pendingDate = ApplicationState.SelectedPendingRequest.effectiveDate;                
            }
            // Stored only after all formatting, so anything that reads these values from
            // ApplicationState gets the formatted amounts and address.
            ApplicationState.SelectedPremise = _premise;
            ApplicationState.SelectedPropertyAddress = _propertyAddress;
        }

        /// <summary>
        /// Sends GET tosquery/account3 through the named client TOSWebApi, passing the premise id,
        /// account id and session id as request headers rather than in the URL. A non-success
        /// status throws an Exception whose message is the response body; otherwise the JSON body
        /// is read into an AccountDetail.
        /// </summary>
        protected async Task<AccountDetail> GetAccountData()
        {
            var accountNumber = ApplicationState.SelectedPendingRequest.accountId;
            var premiseId = ApplicationState.SelectedPendingRequest.premiseId;
            var httpClient = this.HttpClientFactory.CreateClient("TOSWebApi");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "tosquery/account3");
            request.Headers.Add("premId", premiseId);
            request.Headers.Add("acctId", accountNumber);
            request.Headers.Add("sessionId", ApplicationState.SessionId);
            var response = await httpClient.SendAsync(request);

            AccountDetail accountDetail;
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(await response.Content.ReadAsStringAsync());
            }
            else
            {
                accountDetail = await response.Content.ReadFromJsonAsync<AccountDetail>();
            }

            return accountDetail;
        }
    }
}
