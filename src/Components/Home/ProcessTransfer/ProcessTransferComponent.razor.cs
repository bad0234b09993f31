/*
 * Drives a Blazor form that gathers a transfer-of-service request for the selected premise and
 * submits it. Change handlers for premise units, the buyer mailing address and final bill delivery
 * keep the bound TransferOfServiceFormInput consistent. They fill dependent answers with "N/A" or
 * null and switch CSS class strings that shade copied fields. A JavaScript autocomplete started on
 * first render reports a chosen address through a static JSInvokable method, which reaches the
 * live component through a static reference set in the constructor. On submit the form is
 * validated and confirmed; then ProcessTransferServiceRequest writes an audit record, fetches
 * email details, posts a premise characteristic and sends two emails, and any failure ends in an
 * error modal.
 */
using Microsoft.AspNetCore.Components;
using BELMEZA.TOS.Shared.RCL.Shared.Chrome;
using Microsoft.AspNetCore.Components.Forms;
using BlazorBootstrap;
using BELMEZA.TOS.Web.RCL.Components.JQuery;
using BELMEZA.TOS.Shared.Models.Input;
using Microsoft.JSInterop;
using BELMEZA.TOS.Web.RCL.Components.Home.Shared;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace BELMEZA.TOS.Web.RCL.Components.Home.ProcessTransfer
{
    public partial class ProcessTransferComponent : PageComponentBase
    {
        /// <summary>
        /// Mirrors the checkbox value set in OnSameAsPremiseAddressCheckBoxChanged, where the
        /// model's SameAsPremiseAddress is kept equal to it.
        /// </summary>
        protected bool _isSameAsPremiseAddressSelected { get; set; }

        /// <summary>
        /// HandleSubmitClicked calls ShowAsync on this reference, so it must be assigned before a
        /// submit happens.
        /// </summary>
        private ConfirmDialog dialog = default!;

        /// <summary>
        /// The single model behind the form. The EditContext, every change handler and the submit
        /// pipeline all read and write this one instance.
        /// </summary>
        private TransferOfServiceFormInput _transferOfServiceFormInput = new();

        /// <summary>
        /// Recipient list for emailed final bills. Each reset replaces it with a fresh list that is
        /// also assigned to FinalEmailAddresses, so both names point at the same list. The "Postal"
        /// choice sets it to null.
        /// </summary>
        private List<string> _finalBillDeliveryRecipientEmailAddresses = new();

        /// <summary>
        /// CSS class for the buyer mailing address inputs: plain "form-control" when editable, and
        /// with "bg-light text-muted" added when the fields hold the copied premise address.
        /// </summary>
        private string _classBuyerMailingAddress = "form-control";

        private bool _isSaving;

        private string _classFinalBillAddress = "form-control";

        /// <summary>
        /// Set to true when a saved final bill address is picked in
        /// OnFinalBillDeliveryOptionValueChanged, and back to false when that pick is cleared.
        /// </summary>
        private bool _isFinalAddressDisabled;

        /// <summary>
        /// Reset to null whenever the same-as-premise choice changes, in both directions.
        /// </summary>
        private string _mailingAddressLocation = default!;

        private string _premiseMultiUnitValue = "";

        private string _allPremiseUnitsAreSelling = "";

        private string _finalBillDeliveryOptions = default!;

        /// <summary>
        /// Static, so JavaScript can write it through updateBuyerMailingAddress without an
        /// instance. The value is therefore shared by every instance of the component.
        /// </summary>
        private static string _buyermailingAddressComponents = default!;

        /// <summary>
        /// Parts of the last address reported by the autocomplete. All four are updated together,
        /// and only when the reported string splits into exactly four parts.
        /// </summary>
        private static string _buyermailingaddress = default!;
        private static string _buyermailingcity = default!;
        private static string _buyermailingstate = default!;
        private static string _buyermailingzipcode = default!;

        /// <summary>
        /// Contains information about the EditContext
        /// </summary>
        private EditContext _editContext = default!;

        /// <summary>
        /// Represents the ProcessTransferComponent instance.
        /// </summary>
        private static ProcessTransferComponent _processTransfer = default!;

        /// <summary>
        /// Represents the ProcessTransferComponent class.
        /// </summary>
        public ProcessTransferComponent()
        {
            // Keeps the most recently constructed instance so the static updateBuyerMailingAddress
            // can make it re-render. When several instances exist, only the last one constructed
            // is reached.
            _processTransfer = this;
        }

        /// <summary>
        /// The OnInitialized
        /// </summary>
        protected override void OnInitialized()
        {
            // HandleSubmitClicked validates through this context, so it must wrap the same
            // _transferOfServiceFormInput instance that the handlers mutate.
            _editContext = new EditContext(_transferOfServiceFormInput);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once. It marks the nav link, starts the autocomplete through JavaScript interop
            // and prepares the buyer address with the state list.
            if (firstRender)
            {
                await SetNavLinkToActive("homeNavLink");
                await JsRuntime.InvokeVoidAsync("initAutocomplete");
                // Replaces any existing buyer mailing address data with a fresh Address carrying
                // the US state list, so values set on it earlier are dropped.
                _transferOfServiceFormInput.BuyerMailingAddressData = new Address { States = ApplicationState.USStateList };
            }
        }

        /// <summary>
        /// Changes event for Premise Multi-Unit Value.
        /// </summary>
        /// <param name="value">The Premise Multi-Unit Value selected/changed.</param>
        private void OnPremiseMultiUnitValueChanged(string value)
        {
            // Stores the value in both the local field and the model. "0" fills both follow-up
            // answers with "N/A", while "1" or an empty value clears them to null. Any other value
            // leaves the follow-ups as they were.
            _premiseMultiUnitValue = value;
            _transferOfServiceFormInput.PremiseMultiUnitValue = value;
            if (!string.IsNullOrEmpty(_transferOfServiceFormInput.PremiseMultiUnitValue))
            {
                // For "0" the local _allPremiseUnitsAreSelling is left untouched; only the model's
                // two answers are set to "N/A".
                if (_transferOfServiceFormInput.PremiseMultiUnitValue == "0")
                {
                    _transferOfServiceFormInput.AllPremiseUnitsAreSelling = "N/A";
                    _transferOfServiceFormInput.AnswerNotAllUnitsSelling = "N/A";
                }
                else if (_transferOfServiceFormInput.PremiseMultiUnitValue == "1")
                {
                    _allPremiseUnitsAreSelling = "";
                    _transferOfServiceFormInput.AllPremiseUnitsAreSelling = null;
                    _transferOfServiceFormInput.AnswerNotAllUnitsSelling = null;
                }
            }
            else
            {
                _allPremiseUnitsAreSelling = "";
                _transferOfServiceFormInput.AllPremiseUnitsAreSelling = null;
                _transferOfServiceFormInput.AnswerNotAllUnitsSelling = null;
            }
        }

        /// <summary>
        /// Changes event for All Premise Units Are Selling.
        /// </summary>
        /// <param name="value">The All Premise Units Are Selling answer.</param>
        private void OnAllPremiseUnitsAreSellingValueChanged(string value)
        {
            // Same pattern one level down. "1" sets AnswerNotAllUnitsSelling to "N/A", "0" clears
            // it to null, and an empty value nulls both model answers. Other values change nothing
            // further.
            _allPremiseUnitsAreSelling = value;
            _transferOfServiceFormInput.AllPremiseUnitsAreSelling = value;
            if (!string.IsNullOrEmpty(_transferOfServiceFormInput.AllPremiseUnitsAreSelling))
            {
                if (_transferOfServiceFormInput.AllPremiseUnitsAreSelling == "1")
                {
                    _transferOfServiceFormInput.AnswerNotAllUnitsSelling = "N/A";
                }
                else if (_transferOfServiceFormInput.AllPremiseUnitsAreSelling == "0")
                {
                    _transferOfServiceFormInput.AnswerNotAllUnitsSelling = null;
                }
            }
            else
            {
                _transferOfServiceFormInput.AllPremiseUnitsAreSelling = null;
                _transferOfServiceFormInput.AnswerNotAllUnitsSelling = null;
            }
        }

        /// <summary>
        /// Checked/unchecked for SharedMailingAddressForProperty.
        /// </summary>
        private void OnSameAsPremiseAddressInput()
        {
            // When SameAsPremiseAddress is already true, the buyer fields are cleared and made
            // editable; otherwise the selected premise address is copied in and shaded. This
            // mapping is the opposite of the one in OnSameAsPremiseAddressCheckBoxChanged.
            if (_transferOfServiceFormInput.SameAsPremiseAddress)
            {
                _classBuyerMailingAddress = "form-control";
                _mailingAddressLocation = null!;
                _transferOfServiceFormInput.BuyerMailingAddressData.AddressLine1 = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.Unit = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.City = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.State = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.ZipCode = null;
            }
            else
            {
                _classBuyerMailingAddress = "form-control bg-light text-muted";
                _mailingAddressLocation = null!;
                // SelectedPropertyAddress must be set, because its members are read directly. Its
                // postal field is copied into ZipCode.
                PropertyAddress? premiseAddress = ApplicationState.SelectedPropertyAddress;
                _transferOfServiceFormInput.BuyerMailingAddressData.AddressLine1 = premiseAddress.addressLine1;
                _transferOfServiceFormInput.BuyerMailingAddressData.Unit = premiseAddress.unit;
                _transferOfServiceFormInput.BuyerMailingAddressData.City = premiseAddress.city;
                _transferOfServiceFormInput.BuyerMailingAddressData.State = premiseAddress.state;
                _transferOfServiceFormInput.BuyerMailingAddressData.ZipCode = premiseAddress.postal;
            }
            // Requests a re-render so the cleared or copied buyer fields and the new class are
            // shown.
            StateHasChanged();
        }

        private void OnSameAsPremiseAddressCheckBoxChanged(ChangeEventArgs e)
        {
            // The cast needs e.Value to be a boxed bool. A null value throws
            // NullReferenceException, and a string value throws InvalidCastException.
            _isSameAsPremiseAddressSelected = (bool)e.Value;
            _transferOfServiceFormInput.SameAsPremiseAddress = _isSameAsPremiseAddressSelected;
            if (_transferOfServiceFormInput.SameAsPremiseAddress)
            {
                // Clears only the static street value from the last autocomplete pick; the city,
                // state and zip statics keep their values.
                _buyermailingaddress = string.Empty;
                _classBuyerMailingAddress = "form-control bg-light text-muted";
                _mailingAddressLocation = null!;
                PropertyAddress? premiseAddress = ApplicationState.SelectedPropertyAddress;
                _transferOfServiceFormInput.BuyerMailingAddressData.AddressLine1 = premiseAddress.addressLine1;
                _transferOfServiceFormInput.BuyerMailingAddressData.Unit = premiseAddress.unit;
                _transferOfServiceFormInput.BuyerMailingAddressData.City = premiseAddress.city;
                _transferOfServiceFormInput.BuyerMailingAddressData.State = premiseAddress.state;
                _transferOfServiceFormInput.BuyerMailingAddressData.ZipCode = premiseAddress.postal;
            }
            else
            {
                _classBuyerMailingAddress = "form-control";
                _mailingAddressLocation = null!;
                // Unchecking wipes all five buyer fields, including any the user typed before
                // checking the box.
                _transferOfServiceFormInput.BuyerMailingAddressData.AddressLine1 = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.Unit = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.City = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.State = null;
                _transferOfServiceFormInput.BuyerMailingAddressData.ZipCode = null;
            }
        }

        /// <summary>
        /// Updates buyer mailing address from JavaScript
        /// </summary>
        /// <param name="newValue">Address, city, state and zip code separated by '|'.</param>
        [JSInvokable]
        public static void updateBuyerMailingAddress(string newValue)
        {
            // Expects "street|city|state|zip". For example, "A|B|C|D" sets the four statics to A,
            // B, C and D, while "A|B|C" or a five-part string leaves them unchanged, and a null or
            // empty value skips the split. The raw string is stored in every case.
            _buyermailingAddressComponents = newValue;

            if (!string.IsNullOrEmpty(_buyermailingAddressComponents))
            {
                var address = _buyermailingAddressComponents.Split('|');

                if (address.Length == 4)
                {
                    _buyermailingaddress = address[0];
                    _buyermailingcity = address[1];
                    _buyermailingstate = address[2];
                    _buyermailingzipcode = address[3];
                }
            }
            // A static method has no component of its own, so it re-renders the instance captured
            // in the constructor. The null-conditional skips this when no instance has been
            // constructed yet.
            _processTransfer?.StateHasChanged();
        }

        private void OnFinalBillDeliveryOptionsInput()
        {
            // Any input on the delivery options starts over with an empty recipient list shared
            // with the model.
            _finalBillDeliveryRecipientEmailAddresses = new List<string>();
            _transferOfServiceFormInput.FinalEmailAddresses = _finalBillDeliveryRecipientEmailAddresses;
        }

        private void OnFinalBillDeliveryOptionSelected()
        {
            // A non-empty selection gives the plain class, and an empty selection gives the shaded
            // one.
            if (!string.IsNullOrEmpty(_transferOfServiceFormInput.FinalBillDeliveryOptionSelected))
            {
                _classFinalBillAddress = "form-control";
            }
            else
            {
                _classFinalBillAddress = "form-control bg-light text-muted";
            }
        }

        private void OnFinalBillDeliveryOptionsValueChanged(string value)
        {
            // "Email" creates an empty shared recipient list and a placeholder mailing address
            // with "N/A" fields, an empty Unit and ZipCode "00000". "Postal" drops the list and
            // starts a blank Address. An empty value nulls both. Any other value changes only the
            // option fields.
            _finalBillDeliveryOptions = value;
            _transferOfServiceFormInput.FinalBillDeliveryOptions = value;
            if (!string.IsNullOrEmpty(_transferOfServiceFormInput.FinalBillDeliveryOptions))
            {
                if (_transferOfServiceFormInput.FinalBillDeliveryOptions.CompareTo("Email") == 0)
                {
                    _finalBillDeliveryRecipientEmailAddresses = new List<string>();
                    _transferOfServiceFormInput.FinalEmailAddresses = _finalBillDeliveryRecipientEmailAddresses;
                    _transferOfServiceFormInput.FinalBillMailingAddressData = new Address { AddressLine1 = "N/A", Unit = "", City = "N/A", State = "N/A", ZipCode = "00000" };
                }
                else if (_transferOfServiceFormInput.FinalBillDeliveryOptions.CompareTo("Postal") == 0)
                {
                    _finalBillDeliveryRecipientEmailAddresses = null!;
                    _transferOfServiceFormInput.FinalEmailAddresses = null;
                    _transferOfServiceFormInput.FinalBillMailingAddressData = new Address();
                }
            }
            else
            {
                _transferOfServiceFormInput.FinalBillMailingAddressData = null;
                _transferOfServiceFormInput.FinalEmailAddresses = null;
            }
        }

        private void OnFinalBillDeliveryOptionValueChanged(string value)
        {
            // Expects "street|city|state|zip": "A|B|C|D" fills AddressLine1 A, City B, State C and
            // ZipCode D, with an empty Unit. Fewer than four parts throws
            // IndexOutOfRangeException, and extra parts are ignored. FinalBillMailingAddressData
            // must already exist, for example from the "Postal" branch above.
            _transferOfServiceFormInput.FinalBillDeliveryOptionSelected = value;
            if (!string.IsNullOrEmpty(_transferOfServiceFormInput.FinalBillDeliveryOptionSelected))
            {
                _classFinalBillAddress = "form-control bg-light text-muted";
                _isFinalAddressDisabled = true;
                string[] selectedAddress = _transferOfServiceFormInput.FinalBillDeliveryOptionSelected.Split('|');
                _transferOfServiceFormInput.FinalBillMailingAddressData.AddressLine1 = selectedAddress[0];
                _transferOfServiceFormInput.FinalBillMailingAddressData.Unit = string.Empty;
                _transferOfServiceFormInput.FinalBillMailingAddressData.City = selectedAddress[1];
                _transferOfServiceFormInput.FinalBillMailingAddressData.State = selectedAddress[2];
                _transferOfServiceFormInput.FinalBillMailingAddressData.ZipCode = selectedAddress[3];
            }
            else
            {
                // Clearing the choice re-enables the fields and nulls all five, so values typed
                // earlier are lost as well.
                _classFinalBillAddress = "form-control";
                _isFinalAddressDisabled = false;
                _transferOfServiceFormInput.FinalBillMailingAddressData.AddressLine1 = null;
                _transferOfServiceFormInput.FinalBillMailingAddressData.Unit = null;
                _transferOfServiceFormInput.FinalBillMailingAddressData.City = null;
                _transferOfServiceFormInput.FinalBillMailingAddressData.State = null;
                _transferOfServiceFormInput.FinalBillMailingAddressData.ZipCode = null;
            }
        }

        /// <summary>
        /// Handle the behavior associated with the Back button being clicked
        /// </summary>
        private void HandleBackClicked()
        {
            // Navigates to the root without forcing a reload and without replacing the history
            // entry.
            Navigation.NavigateTo("/", false, false);
        }

        /// <summary>
        /// On modal close - navigates to the homepage
        /// </summary>
        private void OnModalClose()
        {
            Navigation.NavigateTo("/", false, false);
        }

        /// <summary>
        /// Handles submit button
        /// </summary>
        private async void HandleSubmitClicked()
        {
            // The method is async void, so no exception reaches the caller. Everything is caught
            // here and shown as a modal instead.
            try
            {

                // Set before validation and cleared in finally, so it covers every path, including
                // failed validation or a declined dialog.
                _isSaving = true;

                // Invalid input, or declining the dialog, ends the method with no modal; only the
                // finally block runs.
                if (_editContext.Validate())
                {
                    // show confirmation modal
                    var confirmation = await dialog.ShowAsync(title: "Confirmation",
                    message1: "You are about to send this request to Riverton Utilities for processing.",
                    message2: "Do you wish to continue?",
                    new ConfirmDialogOptions { Size = DialogSize.Large, IsVerticallyCentered = true });

                    if (confirmation)
                    {
                        if (await ProcessTransferServiceRequest())
                        {
                            // After a successful submit, the search results and criteria are reset
                            // and the static autocomplete values cleared before the success modal
                            // is shown. Closing that modal navigates home through OnModalClose.
                            ApplicationState.SearchPremiseResults = new List<SearchPremiseResult>();
                            ApplicationState.SearchCriteriaInput = new SearchCriteria();
                            _buyermailingaddress = null!;
                            _buyermailingAddressComponents = null!;

                            // show our modal is Transfer is successful
                            var modalSuccessConfiguration = new ModalOption
                            {
                                Title = "Success",
                                Message = "Your request was submitted successfully.",
                                Type = ModalType.Success,
                                Size = ModalSize.Regular
                            };
                            await ModalService.ShowAsync(modalSuccessConfiguration, OnModalClose);
                        }
                        else
                        {
                            // A false result (no email data, no selected premise, or a failed
                            // confirmation send) shows the first configured error message.
                            // Exceptions go to the catch below, which shows the second message.
                            var modalErrorConfiguration = new ModalOption
                            {
                                Title = "Error",
                                Message = ApplicationState.ErrorConfiguration.Message.One,
                                Type = ModalType.Danger,
                                Size = ModalSize.Large
                            };
                            await ModalService.ShowAsync(modalErrorConfiguration);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Each step of ProcessTransferServiceRequest rethrows a plain Exception with a
                // fixed message naming the step. The original exception is logged inside that
                // step, and this log records only the step message.
                Logger.LogError(ex, ex.Message);
                var modalErrorConfiguration = new ModalOption
                {
                    Title = "Error",
                    Message = ApplicationState.ErrorConfiguration.Message.Two,
                    Type = ModalType.Danger,
                    Size = ModalSize.Large,
                    IsVerticallyCentered = true
                };
                await ModalService.ShowAsync(modalErrorConfiguration);
            }
            finally
            {
                _isSaving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Runs four steps in a fixed order: audit, email lookup, premise characteristic update,
        /// then two emails. A failure in any step is logged and rethrown as a generic Exception, so
        /// the later steps do not run. Returns the confirmation send's result, false when email
        /// data or the selected premise is missing, and true without sending when the form input is
        /// null.
        /// </summary>
        protected async Task<bool> ProcessTransferServiceRequest()
        {
            bool isPremiseCharacteristicsUpdate = false;
            bool isEmailSend = false;

            AccountDetail premiseData = ApplicationState.SelectedPremise;
            // Converts the entered date to yyyy-MM-dd. An unparsable or empty date gives an empty
            // string, which skips the characteristic update below.
            string effectiveDate = DateTime.TryParse(_transferOfServiceFormInput.TransferServiceDate, out DateTime result) ? result.ToString("yyyy-MM-dd") : string.Empty;

            try
            {
                // GetEmailAddress may return null. Here it falls back to "" for TitleCompany,
                // while EmailAddress and Comment use the raw value.
                string? titleCompanyEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress() ?? "";
                string titleCompanyDescription = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();

                // premiseId and accountId fall back to empty strings. SelectedPremise itself must
                // be non-null, because it is dereferenced directly.
                Audit auditData = new()
                {
                    SearchCriteria = null,
                    Action = "NEW",
                    SessionId = ApplicationState.SessionId,
                    PremiseId = (!string.IsNullOrEmpty(ApplicationState.SelectedPremise!.premiseId) ? ApplicationState.SelectedPremise.premiseId : string.Empty)!,
                    AccountId = (!string.IsNullOrEmpty(ApplicationState.SelectedPremise!.accountId) ? ApplicationState.SelectedPremise.accountId : string.Empty)!,
                    TitleCompany = titleCompanyEmailAddress!,
                    UserId = string.Empty,
                    EmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress(),
                    Comment = $"User: {ApplicationState.AuthenticationStateData.User.GetEmailAddress()} from: '{titleCompanyDescription}' requested a transfer of service to be added effective date: {_transferOfServiceFormInput.TransferServiceDate}"
                };

                await AddAudit(auditData);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to log audit info");
            }

            EmailDetail emailData;

            try
            {
                // premiseData is the same SelectedPremise used for the audit, so the lookup uses
                // the audited ids.
                emailData = await GetEmailData(premiseData!.premiseId, premiseData.accountId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to get customer email information");
            }

            try
            {
                string titleCompany = ApplicationState.AuthenticationStateData.User.GetTitleCompanyName();

                // The posted id is emailData.premiseId, taken from the email lookup response, not
                // from premiseData.
                if (!string.IsNullOrEmpty(effectiveDate) && emailData != null)
                {
                    await ProcessPremiseCharacteristics(titleCompany, emailData.premiseId, effectiveDate);
                }
                // This is set to true even when the update was skipped for an empty date, so the
                // emails still go out in that case. A null emailData is caught by the check below.
                isPremiseCharacteristicsUpdate = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to update premise characteristic values");
            }

            if (emailData != null && ApplicationState.SelectedPremise != null)
            {
                if (isPremiseCharacteristicsUpdate)
                {
                    if (_transferOfServiceFormInput != null)
                    {
                        try
                        {
                            // Order matters: TitleCompany takes the description the form held,
                            // then the description is overwritten from the user's claims, then the
                            // confirmation address is set.
                            _transferOfServiceFormInput.TitleCompany = _transferOfServiceFormInput.TitleCompanyDescription;
                            _transferOfServiceFormInput.TitleCompanyDescription = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();
                            _transferOfServiceFormInput.ConfirmationEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress();

                            // Send the new request email
                            emailData.EmailType = "New";
                            emailData.requestType = "Transfer Request";
                            // One request object carries both sends. emailData is changed in
                            // place, so only EmailType differs between the sends, and the
                            // reassignment below keeps the same reference.
                            var request = new MandrilSendEmailRequest { TransferOfServiceFormInput = _transferOfServiceFormInput, PremiseData = premiseData, EmailData = emailData };
                            isEmailSend = await SendEmail(request);

                            // Send the confirmation email
                            emailData.EmailType = "Confirmation";
                            request.EmailData = emailData;
                            // Overwrites the first send's result, so the method reports only the
                            // confirmation send.
                            isEmailSend = await SendEmail(request);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, ex.Message);
                            throw new Exception("Error occurred while trying to send email");
                        }
                    }
                    else
                    {
                        // With no form input, nothing is sent and the method still reports
                        // success.
                        isEmailSend = true;
                    }
                }
            }

            return isEmailSend;
        }

        protected async Task ProcessPremiseCharacteristics(string titleCompany, string premiseId, string effectiveDate)
        {
            // Builds an "add" characteristic for the premise with the given effective date and
            // OverrideEffectiveDate set to "N".
            EntityCharacteristic entityCharacteristicData = new()
            {
                TransactionType = "add",
                SessionId = ApplicationState.SessionId,
                EntityId = premiseId,
                Type = "TRANOFSV",
                EffectiveDate = effectiveDate,
                OverrideEffectiveDate = "N"
            };

            // Posts JSON through the named "TOSWebApi" client. A non-success status throws with
            // the response body as the message, which the caller logs.
            var entityCharacteristicResponse = await HttpClientFactory.CreateClient("TOSWebApi").PostAsJsonAsync("premcharupdate", entityCharacteristicData);

            if (!entityCharacteristicResponse.IsSuccessStatusCode)
            {
                throw new Exception(await entityCharacteristicResponse.Content.ReadAsStringAsync());
            }
        }

        protected async Task<EmailDetail> GetEmailData(string premiseId, string accountId)
        {
            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");
            // The account id, premise id and session id travel as request headers, not in the URL.
            HttpRequestMessage httpRequestMessage = new(HttpMethod.Get, "tosquery/emailfhd");
            httpRequestMessage.Headers.Add("acctId", accountId);
            httpRequestMessage.Headers.Add("premId", premiseId);
            httpRequestMessage.Headers.Add("sessionId", ApplicationState.SessionId);
            var response = await httpClient.SendAsync(httpRequestMessage);
            EmailDetail? emailData;
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // ReadFromJsonAsync returns null for a JSON null body. The caller treats that as
                // missing email data, and the request then ends with false.
                emailData = await response.Content.ReadFromJsonAsync<EmailDetail>();
            }
            return emailData;
        }
    }
}
