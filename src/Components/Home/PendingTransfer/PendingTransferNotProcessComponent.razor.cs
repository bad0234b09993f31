/*
 * Shows a pending transfer together with a fixed alert message, the account information, a Back
 * button and, only when the selected request's isCancelRequestButtonActive flag is set, a Cancel
 * Request button that opens the cancel modal. After the first render, OnAfterRenderAsync calls
 * PopulateDataFields, which fetches the account through GetAccountData and formats the amounts. It
 * then builds the property address, falling back to the address on
 * ApplicationState.SelectedPendingRequest wherever account fields are empty. Load failures are
 * logged and shown in an error modal, and the page keeps whatever data was set before the failure.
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
using BlazorBootstrap;
using System.Net.Http.Json;
using BELMEZA.TOS.Shared.Extensions;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer
{
    public class PendingTransferNotProcessComponent : PageComponentBase
    {
        /// <summary>
        /// Starts empty so that AccountInformation has an object before loading; PopulateDataFields
        /// replaces it with the fetched account.
        /// </summary>
        private AccountDetail _premise = new AccountDetail();
        /// <summary>
        /// PopulateDataFields fills it field by field, and it is passed to AccountInformation.
        /// </summary>
        PropertyAddress _propertyAddress = new PropertyAddress();
        private string _confirmationEmailAddress = "";
        private CancelRequestComponentModal _cancelRequestModal { get; set; }
        /// <summary>
        /// True while HandleCancelRequestClicked runs; it selects the disabled Cancel Request
        /// button.
        /// </summary>
        private bool _isCancelling ;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<BELMEZA.TOS.Shared.RCL.Shared.Chrome.PageTitleBox>(0);
            __builder.AddAttribute(1, "TitleHeading", "Pending Transfer of Service Information");
            __builder.CloseComponent();
            if (_isLoading)
            {
                __builder.OpenComponent<BELMEZA.TOS.Web.RCL.Components.Home.Shared.LoadingIndicatorCard>(2);
                __builder.CloseComponent();
            }
            else
            {
                // A single static markup block holds the whole message card, so its text can be
                // edited here without touching any sequence numbers.
                __builder.AddMarkupContent(3, "<div class=\"row\"><div class=\"col\"><div class=\"card\"><div class=\"card-body\"><h4 class=\"header-title\">Account Message</h4>\r\n                    <p class=\"text-muted font-14 mb-3\"></p>\r\n                    <div class=\"alert alert-danger\" role=\"alert\">\r\n                        Transfer is currently pending and will be processed within 2-5 business days of the submittal date, depending on request volume. Changes can be made up to the day prior to the final read date. If further assistance is needed, please contact customer care at <a href=\"mailto:customercare@utility.example\">customercare@utility.example</a> or 555-555-0100, Mon – Fri 7:30 a.m. – 5:30 p.m.\r\n                    </div></div></div></div></div>");
                __builder.OpenComponent<BELMEZA.TOS.Web.RCL.Components.Home.Shared.AccountInformation>(4);
                __builder.AddAttribute(5, "Premise", this._premise);
                __builder.AddAttribute(6, "PropertyAddress", this._propertyAddress);
                __builder.CloseComponent();
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "mb-3");
                __builder.OpenElement(9, "button");
                __builder.AddAttribute(10, "type", "button");
                __builder.AddAttribute(11, "class", "btn btn-secondary");
                __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackClicked));
                __builder.AddContent(13, "Back");
                __builder.CloseElement();
                // The cancel button appears only when the selected request allows it, but the
                // modal below is rendered either way.
                if (this.ApplicationState.SelectedPendingRequest.isCancelRequestButtonActive)
                {
                    if (_isCancelling)
                    {
                        __builder.AddMarkupContent(14, "<button type=\"button\" class=\"btn btn-primary disabled\" style=\"margin-left:6px;\">Cancel Request...</button>");
                    }
                    else
                    {
                        __builder.OpenElement(15, "button");
                        __builder.AddAttribute(16, "type", "button");
                        __builder.AddAttribute(17, "class", "btn btn-primary");
                        __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelRequestClicked));
                        __builder.AddAttribute(19, "style", "margin-left:6px;");
                        __builder.AddContent(20, "Cancel Request");
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\r\n    ");
                __builder.OpenComponent<CancelRequestComponentModal>(22);
                __builder.AddAttribute(23, "OnChangedCallback", EventCallback.Factory.Create<string>(this, OnModalAfterCancelled));
                __builder.AddComponentReferenceCapture(24, value => { this._cancelRequestModal = (CancelRequestComponentModal)value; });
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// Unlike the other pending-transfer page, a load failure keeps the user here and shows an
        /// error modal. The finally still clears _isLoading, so the content renders with whatever
        /// data was set before the failure.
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
                    _isLoading = false;
                    this.StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Keeps the email address that the modal's callback passes in, then closes the modal.
        /// </summary>
        private void OnModalAfterCancelled(string emailAddress)
        {
            _confirmationEmailAddress = emailAddress;
            _cancelRequestModal.Close();
        }

        private void HandleBackClicked()
        {
            Navigation.NavigateTo("/");
        }

        /// <summary>
        /// An async void event handler. Errors from Open are logged and shown in an error modal,
        /// and the finally clears _isCancelling and re-renders.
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
        /// The account values are loaded and formatted first, and the request's address is used
        /// only to fill gaps in them.
        /// </summary>
        protected async Task PopulateDataFields()
        {
            _premise = await GetAccountData();

            //Billing information
            _premise.currentAmount = !String.IsNullOrEmpty(_premise.currentAmount) ? decimal.Parse(_premise.currentAmount).ToString("C") : _premise.currentAmount;
            // Each non-empty amount is parsed and formatted in the current culture's currency
            // format. A non-numeric value throws, and the error modal shows it.
            _premise.lastBillAmount = !String.IsNullOrEmpty(_premise.lastBillAmount) ? decimal.Parse(_premise.lastBillAmount).ToString("C") : _premise.lastBillAmount;
            _premise.highestAmount = !String.IsNullOrEmpty(_premise.highestAmount) ? decimal.Parse(_premise.highestAmount).ToString("C") : _premise.highestAmount;

            var pendingData = ApplicationState.SelectedPendingRequest;
            // Builds the street line from the request. With a prefix, "100", "N" and "Main" give
            // "100 N Main"; without one, they give "100 Main". A non-empty streetType is then
            // added, for example "100 N Main St".
            string address = !String.IsNullOrEmpty(pendingData.streetPrefix) ?
                $"{pendingData.houseNumber} {pendingData.streetPrefix} {pendingData.streetName}" :
                pendingData.houseNumber + " " + pendingData.streetName;
            address = !String.IsNullOrEmpty(pendingData.streetType) ?
                address + " " + pendingData.streetType : address;
            string city = pendingData.city;
            string postal = pendingData.postal;
            // With a mail source, PREM in any casing uses the premise mailing fields and any other
            // value uses the person fields. Each of line, city and postal falls back on its own to
            // the request's value when empty. Without a mail source, the request's whole address
            // is used.
            if (!String.IsNullOrEmpty(_premise.pendingMailSource))
            {
                if (_premise.pendingMailSource.ToUpper().CompareTo("PREM") == 0)
                {
                    _propertyAddress.addressLine1 = !String.IsNullOrEmpty(_premise.pendingPremiseMail) ? _premise.pendingPremiseMail : address;
                    _propertyAddress.city = !String.IsNullOrEmpty(_premise.pendingPremiseCity) ? _premise.pendingPremiseCity : city;
                    // The ZIP+4 split applies only to an account postal code of 9 trimmed
                    // characters; the request's postal code is used unformatted as the fallback.
                    _propertyAddress.postal = !String.IsNullOrEmpty(_premise.pendingPremisePostal) ? _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal : postal;
                }
                else
                {
                    _propertyAddress.addressLine1 = !String.IsNullOrEmpty(_premise.pendingPersonMail) ? _premise.pendingPersonMail : address;
                    _propertyAddress.city = !String.IsNullOrEmpty(_premise.pendingPersonCity) ? _premise.pendingPersonCity : city;
                    _propertyAddress.postal = !String.IsNullOrEmpty(_premise.pendingPersonPostal) ? _premise.pendingPersonPostal.Trim().Length == 9 ? _premise.pendingPersonPostal.Trim().Substring(0, 5) + "-" + _premise.pendingPersonPostal.Trim().Substring(5, 4) : _premise.pendingPersonPostal : postal;
                }
            }
            else
            {
                _propertyAddress.addressLine1 = address;
                _propertyAddress.city = city;
                _propertyAddress.postal = postal;
            }
            // The unit prefers numberUnits from the account and falls back to the request's unit.
            _propertyAddress.unit = !String.IsNullOrEmpty(_premise.numberUnits) ? _premise.numberUnits : pendingData.unit;
            // The state is the fixed text CO, whichever source the address came from.
            _premise.PremiseFullAddress = $"{_propertyAddress.addressLine1} {_propertyAddress.city}, CO {_propertyAddress.postal}";

            // A non-empty effectiveDate on the request replaces the account's pendingDate.
            if (!String.IsNullOrEmpty(ApplicationState.SelectedPendingRequest.effectiveDate))
            {
                _premise.pendingDate = ApplicationState.SelectedPendingRequest.effectiveDate;
            }

            // Only SelectedPremise is written back; this page leaves
            // ApplicationState.SelectedPropertyAddress unchanged.
            ApplicationState.SelectedPremise = _premise;
        }

        /// <summary>
        /// Makes the same GET tosquery/account3 call with premId, acctId and sessionId headers. A
        /// non-success status throws with the response body as its message, and OnAfterRenderAsync
        /// turns that into the error modal.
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
