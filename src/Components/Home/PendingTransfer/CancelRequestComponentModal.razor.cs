/*
 * Drives a modal form that sends a cancellation of a pending transfer request for the selected
 * premise. Submitting validates the form and asks for confirmation. ProcessCancelRequest then runs
 * its steps in order: write an audit record, fetch email details from the web API, delete the
 * premise's transfer characteristic, and send a cancellation email followed by a confirmation
 * email. Each step logs its failure and rethrows it as a stage-specific exception, which the
 * submit handler turns into an error modal. After each valid submit, the form model and its
 * EditContext are replaced together.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Shared.Models.Input;
using System.Net.Http.Json;
using System.Threading.Tasks;
using BELMEZA.TOS.Web.Shared.Extensions;
using BlazorBootstrap;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer;

public partial class CancelRequestComponentModal : PageComponentBase
{
    /// <summary>
    /// Created once per component instance, so each modal instance holds its own distinct value.
    /// </summary>
    public Guid Guid = Guid.NewGuid();

    /// <summary>
    /// The markup reads these two strings and ShowBackdrop; Open and Close are the methods here
    /// that change them.
    /// </summary>
    public string ModalDisplay = "none;";
    public string ModalClass = "";

    private RequestInput _cancelRequestInput = new();

    /// <summary>
    /// Set through a component reference in the markup and null until the first render, which is
    /// why OnAfterRenderAsync checks it before focusing.
    /// </summary>
    private InputText emailAddressInputForFocus;
    /// <summary>
    /// Assigned by the markup reference; the submit handler awaits its ShowAsync to get the user's
    /// answer.
    /// </summary>
    private ConfirmDialog dialog = default!;
    /// <summary>
    /// True for the whole submit handler, dialogs included, and reset in finally so that an error
    /// still clears it.
    /// </summary>
    private bool _isCancelling;
    private EditContext _editContext;

    [Parameter]
    public EventCallback<string> OnChangedCallback { get; set; }

    public bool ShowBackdrop = false;

    /// <summary>
    /// StateHasChanged forces a re-render so the new display values take effect even when the call
    /// does not come from one of this component's own event handlers.
    /// </summary>
    public void Open()
    {
        ModalDisplay = "block;";
        ModalClass = "Show";
        ShowBackdrop = true;

        StateHasChanged();
    }

    public void Close()
    {
        ModalDisplay = "none";
        ModalClass = "";
        ShowBackdrop = false;

        StateHasChanged();
    }

    /// <summary>
    /// The EditContext wraps the first model instance; it is created anew whenever the model is
    /// replaced after a submit, so Validate checks the object the form binds.
    /// </summary>
    protected override void OnInitialized()
    {
        _editContext = new EditContext(_cancelRequestInput);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not only the first, so focus returns to the email input each
        // time the component redraws. The null checks cover renders where the input is absent.
        if (emailAddressInputForFocus?.Element != null)
        {
            await emailAddressInputForFocus.Element.Value.FocusAsync().ConfigureAwait(false);
        }
    }

    public async Task OnChange()
    {
        // InvokeAsync runs the parent callback on the renderer's dispatcher, passing the email
        // currently bound in the model.
        await InvokeAsync(() => OnChangedCallback.InvokeAsync(_cancelRequestInput.EmailAddress));
    }

    private void OnModalClose()
    {
        Close();
    }

    private void OnModalCloseSuccess()
    {
        Close();
        // Used only on the success path: forceLoad and replace are both false, so this is a
        // client-side navigation to the root that adds a history entry.
        Navigation.NavigateTo("/",false, false);
    }

    private async void HandleValidCancelRequestSubmit()
    {
        try
        {
            // The flag is set before validation, so it is also true during the invalid-form path
            // until finally runs.
            _isCancelling = true;

            // Validate checks _editContext, which must wrap the current _cancelRequestInput. An
            // invalid form just closes the modal with no message.
            if (_editContext.Validate())
            {
                var confirmation = new ConfirmDialogOptions() { Size = DialogSize.Large, IsVerticallyCentered = true };

                // Only an explicit true from the dialog sends the request. Any other result skips
                // straight to the callback and reset below.
                if (await dialog.ShowAsync(title: "Confirmation", message1: "You are about to send this cancelled request to Northfield Utilities for processing.", message2: "Do you wish to continue?", confirmDialogOptions: confirmation) == true)
                {
                    // A false result, rather than an exception, means no email details came back
                    // or the last email send reported failure. Exceptions fall through to the
                    // catch below.
                    var successfulServiceCall = await ProcessCancelRequest();

                    if (successfulServiceCall)
                    {
                        var modalSuccessCancelRequestOptionData = new ModalOption()
                        {
                            Title = "Success",
                            Message = "Your request has been sent to Northfield Utilities for processing.",
                            Type = ModalType.Success,
                            Size = ModalSize.Regular
                        };

                        // Dismissing the success modal runs OnModalCloseSuccess, which closes this
                        // modal and navigates home.
                        await ModalService.ShowAsync(modalSuccessCancelRequestOptionData, OnModalCloseSuccess);
                    }
                    else
                    {
                        var modalErrorCancelRequestOptionData = new ModalOption()
                        {
                            Title = "Error",
                            Message = "Unable to process your request. If you are still having the same issue please call 555.555.0100 during business hours to report.",
                            Type = ModalType.Danger,
                            Size = ModalSize.Large
                        };

                        await ModalService.ShowAsync(modalErrorCancelRequestOptionData, OnModalClose);
                    }
                }

                // Runs whether or not the user confirmed, so the parent receives the email and the
                // form is cleared even after a declined dialog.
                await InvokeAsync(() => OnChangedCallback.InvokeAsync(_cancelRequestInput.EmailAddress));

                // Model and EditContext are replaced together; replacing only the model would
                // leave Validate checking the previous object.
                _cancelRequestInput = new RequestInput();
                _editContext = new EditContext(_cancelRequestInput);
            }
            else
            {
                Close();
            }
        }
        catch (Exception ex)
        {
            // The stage-specific exceptions from ProcessCancelRequest arrive here. The user sees
            // the configured generic message, not the stage text.
            Logger.LogError(ex, ex.Message);

            var modalErrorOptionData = new ModalOption()
            {
                Title = "Error",
                Message = ApplicationState.ErrorConfiguration.Message.Two,
                Type = ModalType.Danger,
                Size = ModalSize.Large,
                IsVerticallyCentered = true
            };

            await ModalService.ShowAsync(modalErrorOptionData, OnModalClose);
        }
        finally
        {
            _isCancelling = false;

            // The handler is async void, so this explicit StateHasChanged is what re-renders the
            // component after the awaited work and the flag reset.
            StateHasChanged();
        }
    }

    protected async Task<bool> ProcessCancelRequest()
    {
        // isEmailSend becomes the return value and stays false when the email step is skipped.
        bool isCharacteristicsDeleted = false;

        bool isEmailSend = false;

        var premiseData = ApplicationState.SelectedPremise;

        try
        {
            // A missing user email becomes an empty string in the comment text and TitleCompany,
            // while EmailAddress keeps the raw value.
            var userEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress();
            var emailAddress = userEmailAddress ?? "";
            var titleCompanyLoggedIn = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();
            
            // PremiseId and AccountId fall back to empty strings when the selected premise has
            // null or empty ids.
            var auditInput = new Audit()
            {
                SearchCriteria = null,
                Action = "CANCEL",
                SessionId = ApplicationState.SessionId,
                PremiseId = !string.IsNullOrEmpty(ApplicationState.SelectedPremise.premiseId) ? ApplicationState.SelectedPremise.premiseId : string.Empty,
                AccountId = !string.IsNullOrEmpty(ApplicationState.SelectedPremise.accountId) ? ApplicationState.SelectedPremise.accountId : string.Empty,
                TitleCompany = emailAddress,
                UserId = string.Empty,
                EmailAddress = userEmailAddress,
                Comment = $"User: {emailAddress} from: '{titleCompanyLoggedIn}' requested a transfer of service to be canceled"
            };

            await AddAudit(auditInput);
        }
        catch(Exception auditEx)
        {
            Logger.LogError(auditEx, auditEx.Message);
            
            // Because the audit is written first, a failure here stops the request before any
            // email data is fetched or any characteristic is deleted.
            throw new Exception("Error occurred while trying to log audit info");
        }
        
        EmailDetail? emailData = null;

        try
        {
            // Any non-success response throws inside GetEmailData and is rewrapped below with a
            // stage message.
            emailData = await GetEmailData(premiseData.premiseId, premiseData.accountId);
        }
        catch(Exception emailEx)
        {
            Logger.LogError(emailEx, emailEx.Message);

            throw new Exception("Error occurred while trying to get customer email information");
        }

        try
        {
            // The delete call uses the title company name, while the email form below uses the
            // title company description.
            var titleCompany = ApplicationState.AuthenticationStateData.User.GetTitleCompanyName();

            DateTime parsedDate;
            // The pending date is normalised to yyyy-MM-dd, e.g. "3/7/2024" becomes "2024-03-07".
            // An unparseable or empty date skips the delete call but still counts as done, so the
            // emails go out anyway. A null emailData skips it too, and the check below returns false.
            string formattedEffectiveDate = DateTime.TryParse(premiseData.pendingDate, out parsedDate) ? parsedDate.ToString("yyyy-MM-dd") : string.Empty;

            if (!string.IsNullOrEmpty(formattedEffectiveDate) && emailData != null)
            {
                await DeletePremiseCharacteristics(titleCompany, emailData.premiseId, formattedEffectiveDate);
            }

            isCharacteristicsDeleted = true;
        }
        catch (Exception premCharEx)
        {
            Logger.LogError(premCharEx, premCharEx.Message);
            
            throw new Exception("Error occurred while trying to update premise characteristic values");
        }

        // When no email details came back, a warning is logged and the method returns false, which
        // the caller shows as the error modal.
        if(emailData != null && premiseData != null)
        {
            if(isCharacteristicsDeleted)
            {
                try
                {
                    var titleCompanyDescription = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();

                    // Requestor and title company fields come from the logged-in user's
                    // description. Buyer, seller, phone and address fields are filled with fixed
                    // literal values, and the transfer date is today in MM/dd/yyyy form.
                    var transferOfServiceFormInput = new TransferOfServiceFormInput()
                    {
                        TitleCompany = titleCompanyDescription,
                        TitleCompanyDescription = titleCompanyDescription,
                        ConfirmationEmailAddress = _cancelRequestInput.EmailAddress,
                        RequestorFullName = titleCompanyDescription,
                        RequestorEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress(),
                        TransferServiceDate = DateTime.Now.ToString("MM/dd/yyyy"),
                        BuyerName = "Cancel Request",
                        BuyerPhoneNumber = "555-555-0100",
                        SellerName = "Cancel Request",
                        SellerPhoneNumber = "555-555-0100",
                        PremiseMultiUnitValue = "0",
                        AllPremiseUnitsAreSelling = "N/A",
                        AnswerNotAllUnitsSelling = "N/A",
                        FinalBillDeliveryOptions = "Postal",
                        BuyerMailingAddressData = new Address()
                        {
                            AddressLine1 = "DUMMIES ADDRESS",
                            City = "DUMMIES CITY",
                            State = "CO",
                            ZipCode = "00000"
                        },
                        FinalBillMailingAddressData = new Address()
                        {
                            AddressLine1 = "DUMMIES ADDRESS",
                            City = "DUMMIES CITY",
                            State = "CO",
                            ZipCode = "00000"
                        }
                    };

                    // Both emails share one request object and one EmailDetail instance; EmailType
                    // is switched from Cancellation to Confirmation between the two sends.
                    emailData.EmailType = "Cancellation";
                    emailData.requestType = "Cancellation of Transfer Request";

                    var submitRequest = new MandrilSendEmailRequest
                    {
                        TransferOfServiceFormInput = transferOfServiceFormInput,
                        PremiseData = premiseData,
                        EmailData = emailData
                    };

                    isEmailSend = await SendEmail(submitRequest);

                    emailData.EmailType = "Confirmation";

                    submitRequest.EmailData = emailData;

                    // This assignment overwrites the first send's result, so the returned value
                    // reflects only the confirmation send.
                    isEmailSend = await SendEmail(submitRequest);
                }
                catch (Exception emailSendEx)
                {
                    Logger.LogError(emailSendEx, emailSendEx.Message);
                    
                    throw new Exception("Error occurred while trying to send email");
                }
            }
        }
        else
        {
            Logger.LogWarning("Email Data and Account Data is null/empty so no email send");
        }

        return isEmailSend;
    }

    protected async Task DeletePremiseCharacteristics(string titleCompany, string premiseId, string effectiveDate)
    {
        // Describes a delete transaction for the TRANOFSV characteristic of the premise at the
        // given yyyy-MM-dd effective date, with the override flag set to N.
        var entityCharacteristic = new EntityCharacteristic()
        {
            TransactionType = "delete",
            SessionId = ApplicationState.SessionId,
            EntityId = premiseId,
            Type = "TRANOFSV",
            EffectiveDate = effectiveDate,
            OverrideEffectiveDate = "N"
        };

        // Uses the named TOSWebApi client. A non-success status throws with the response body as
        // the message, which ProcessCancelRequest logs and wraps.
        var response = await HttpClientFactory.CreateClient("TOSWebApi").PostAsJsonAsync("premcharupdate", entityCharacteristic);

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception(message: await response.Content.ReadAsStringAsync());
        }
    }

    protected async Task<EmailDetail> GetEmailData(string premiseId, string accountId)
    {
        var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

        // This GET carries the account, premise and session ids as request headers rather than as
        // query parameters.
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"tosquery/emailfhd");

        httpRequestMessage.Headers.Add("acctId", accountId);

        httpRequestMessage.Headers.Add("premId", premiseId);

        httpRequestMessage.Headers.Add("sessionId", ApplicationState.SessionId);

        var response = await httpClient.SendAsync(httpRequestMessage);

        EmailDetail emailData;

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception(message: await response.Content.ReadAsStringAsync());
        }

        // ReadFromJsonAsync yields null for a JSON null body, and ProcessCancelRequest treats that
        // as having no email details.
        emailData = await response.Content.ReadFromJsonAsync<EmailDetail>();

        return emailData;
    }
}
