/*
 * Shows a modal form that collects a confirmation email address and submits an update to a pending
 * service transfer. The parent shows and hides it through Open and Close, which switch the display
 * style, the CSS class and a backdrop. On a valid submit the user confirms in a dialog. If
 * OldHashValue and NewHashValue differ, ProcessUpdateRequest then writes an audit entry, fetches
 * customer email details, moves the premise characteristic from the old effective date to the new
 * one, and sends an update email and then a confirmation email. A success or error modal follows,
 * the parent receives the entered address through OnChangedCallback, and the form model is reset.
 */
using BlazorBootstrap;
using BELMEZA.TOS.Shared.Models;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Settings;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer
{
    public class UpdateRequestComponentModal: PageComponentBase
    {
        /// <summary>
        /// Receives the email address typed into the form, both after each submit that passes
        /// validation (whether confirmed or not) and whenever OnChange is called.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnChangedCallback { get; set; }

        /// <summary>
        /// Compared with NewHashValue using string CompareTo. When the two are equal, no update is
        /// sent and the submit is treated as a success.
        /// </summary>
        [Parameter]
        public string OldHashValue { get; set; }

        [Parameter]
        public string NewHashValue { get; set; }

        public Guid Guid = Guid.NewGuid();

        /// <summary>
        /// Placed after "display:" in the modal's style attribute. Open sets it to "block;" and
        /// Close sets it to "none".
        /// </summary>
        public string ModalDisplay = "none;";

        public string ModalClass = "";

        /// <summary>
        /// Set by ProcessUpdateRequest to the pending date and the requested date in yyyy-MM-dd
        /// form, or to empty when a date does not parse. The audit comment and the characteristic
        /// calls use these same values.
        /// </summary>
        private string _oldEffectiveDate = "";
        private string _newEffectiveDate = "";

        /// <summary>
        /// Model of the EditForm. After each confirmed or declined submit it is replaced with a new
        /// instance, which clears the input.
        /// </summary>
        private RequestInput _updateRequestInput = new();

        /// <summary>
        /// Captured reference used after each render to put keyboard focus in the email box.
        /// </summary>
        private InputText emailAddressInputForFocus;

        /// <summary>
        /// Captured from the ConfirmDialog rendered next to the modal. HandleUpdateClicked
        /// dereferences it, and it is set once the component has rendered.
        /// </summary>
        private ConfirmDialog? dialog;
        /// <summary>
        /// While true, the submit button renders as a disabled "Updating Request..." button. The
        /// finally block in HandleUpdateClicked resets it.
        /// </summary>
        private bool _isUpdating;

        public bool ShowBackdrop;

        /// <summary>
        /// The form body comes from BuildFormContent as the EditForm's ChildContent. The
        /// ConfirmDialog and the backdrop sit outside the modal-dialog element, and the backdrop
        /// appears only while ShowBackdrop is true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "updateRequestModal");
            builder.AddAttribute(2, "class", "modal " + ModalClass);
            builder.AddAttribute(3, "style", "display:" + ModalDisplay);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-dialog-centered");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenComponent<EditForm>(8);
            builder.AddAttribute(9, "class", "form-layout");
            builder.AddAttribute(10, "Model", _updateRequestInput);
            builder.AddAttribute(11, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleUpdateClicked));
            // The lambda ignores its EditContext argument and hands back BuildFormContent itself
            // as the fragment to render.
            builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<ConfirmDialog>(60);
            builder.AddComponentReferenceCapture(61, value => dialog = (ConfirmDialog)value);
            builder.CloseComponent();

            if (ShowBackdrop)
            {
                builder.AddMarkupContent(62, "<div class=\"modal-backdrop fade show\"></div>");
            }
        }

        /// <summary>
        /// These sequence numbers belong to the child-content frames, so they only need to stay
        /// stable within this method. Gaps such as 14, 24 and 43 have no effect.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(13);
            builder.CloseComponent();

            // Header
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "modal-header");
            builder.AddMarkupContent(17, "<h5 class=\"modal-title\">Update Request</h5>");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn-close");
            builder.AddAttribute(21, "data-bs-dismiss", "modal");
            builder.AddAttribute(22, "aria-label", "Close");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();
            builder.CloseElement();

            // Body
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-body");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-lg-12");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "form-group");
            builder.AddMarkupContent(33, "<label>Please enter an email address to send confirmation email message<code>*</code>:</label>\r\n<br>\r\n");

            // Binding is written out by hand. Value feeds the box, ValueChanged writes back to the
            // model, and ValueExpression names the field so validation messages attach to it.
            // MaxLength passes through as an extra attribute on the input element.
            builder.OpenComponent<InputText>(34);
            builder.AddAttribute(35, "type", "text");
            builder.AddAttribute(36, "class", "form-control");
            builder.AddAttribute(37, "MaxLength", "75");
            builder.AddAttribute(38, "placeholder", "eg: someone@titlecompany.example");
            builder.AddAttribute(39, "Value", _updateRequestInput.EmailAddress);
            builder.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _updateRequestInput.EmailAddress = value; }));
            builder.AddAttribute(41, "ValueExpression", (Expression<Func<string>>)(() => _updateRequestInput.EmailAddress));
            builder.AddComponentReferenceCapture(42, value => emailAddressInputForFocus = (InputText)value);
            builder.CloseComponent();

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "text-danger mt-1");
            // Shows any messages the validator records for EmailAddress, based on the rules
            // RequestInput declares.
            builder.OpenComponent<ValidationMessage<string>>(46);
            builder.AddAttribute(47, "For", (Expression<Func<string>>)(() => _updateRequestInput.EmailAddress));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Footer
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "modal-footer");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "class", "btn btn-secondary");
            builder.AddAttribute(54, "data-bs-dismiss", "modal");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(56, "Close");
            builder.CloseElement();

            // Both markup buttons are of type submit, so they trigger the EditForm submit.
            // OnValidSubmit runs only if validation passes.
            if (_isUpdating)
            {
                builder.AddMarkupContent(57, "<button type=\"submit\" class=\"btn btn-primary disabled\">Updating Request...</button>");
            }
            else
            {
                builder.AddMarkupContent(58, "<button type=\"submit\" class=\"btn btn-primary\">Update Request</button>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Open and Close are called from outside this component's own event handlers, so
        /// StateHasChanged is what makes the new display state render.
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
        /// Built from the current model in OnInitialized and built again each time the model is
        /// replaced. HandleUpdateClicked validates through it.
        /// </summary>
        EditContext? _editContext;

        protected override void OnInitialized()
        {
            _editContext = new EditContext(_updateRequestInput);
        }

        /// <summary>
        /// Runs after every render, not only the first, so focus returns to the email box each time
        /// the component re-renders. Element stays null until the input has rendered, hence the
        /// check.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (emailAddressInputForFocus?.Element != null)
                await emailAddressInputForFocus.Element.Value.FocusAsync();
        }

        /// <summary>
        /// InvokeAsync runs the callback on the renderer's synchronization context, so this method
        /// can be called from outside it.
        /// </summary>
        public async Task OnChange()
        {
            await InvokeAsync(() => OnChangedCallback.InvokeAsync(_updateRequestInput.EmailAddress));
        }

        /// <summary>
        /// Callback for the error modals: the form just closes.
        /// </summary>
        private void OnModalClose()
        {
            Close();
        }

        /// <summary>
        /// Callback for the success modal: the form closes and the app returns to the root route.
        /// </summary>
        private void OnModalCloseSuccess()
        {
            Close();
            Navigation.NavigateTo($"/", false, false);
        }


        /// <summary>
        /// Runs as the OnValidSubmit handler. The steps are: mark busy, validate, ask for
        /// confirmation, send the update or skip it, show the result modal, notify the parent and
        /// reset the model. If validation fails, the modal closes instead. Any exception from
        /// ProcessUpdateRequest ends in the catch block, which shows the configured generic error
        /// message.
        /// </summary>
        private async void HandleUpdateClicked()
        {
            try
            {
                _isUpdating = true;

                // Validates the context around the current input object; it is created anew below
                // whenever _updateRequestInput is replaced.
                if (_editContext!.Validate())
                {
                    if (await dialog!.ShowAsync(title: "Confirmation",
                                                message1: "You are about to send this updated request to Northfield Utilities for processing",
                                                message2: "Do you wish to continue?",
                                                confirmDialogOptions: new() { Size = DialogSize.Large, IsVerticallyCentered = true }) == true)
                    {
                        bool returnResult;

                        // Example: equal hashes give CompareTo 0, so no API call is made,
                        // returnResult is true, and the success modal still appears.
                        if (OldHashValue.CompareTo(NewHashValue) != 0)
                        {
                            returnResult = await ProcessUpdateRequest();
                        }
                        else
                        {
                            returnResult = true;
                        }

                        if (returnResult)
                        {
                            var option = new ModalOption()
                            {
                                Title = "Success",
                                Message = "Your request has been sent to Northfield Utilities for processing.",
                                Type = ModalType.Success,
                                Size = ModalSize.Regular
                            };

                            await ModalService!.ShowAsync(option, OnModalCloseSuccess);
                        }
                        else
                        {
                            var option = new ModalOption()
                            {
                                Title = "Error",
                                Message = "Unable to process your request. If you are still having the same issue please call 555.555.0199 during business hours to report.",
                                Type = ModalType.Danger,
                                Size = ModalSize.Regular
                            };

                            await ModalService!.ShowAsync(option, OnModalClose);
                        }
                    }

                    // Runs whether the dialog was confirmed or declined, and before the model is
                    // replaced, so the parent receives the address that was actually entered.
                    await InvokeAsync(() => OnChangedCallback.InvokeAsync(_updateRequestInput.EmailAddress));

                    _updateRequestInput = new RequestInput();
                    _editContext = new EditContext(_updateRequestInput);
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                var option = new ModalOption()
                {
                    Title = "Error",
                    Message = ApplicationState!.ErrorConfiguration.Message.Two,
                    Type = ModalType.Danger,
                    Size = ModalSize.Regular,
                    IsVerticallyCentered = true
                };

                await ModalService!.ShowAsync(option, OnModalClose);
            }
            finally
            {
                // The handler is async void, so the event callback only sees it up to its first
                // await. The explicit StateHasChanged makes the cleared busy state render in every
                // outcome.
                _isUpdating = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns the result of the last SendEmail call, the confirmation email, or false when
        /// email details are missing. Each stage (audit, email lookup, characteristic move,
        /// sending) logs its own exception and throws a new one with a stage-specific message,
        /// which HandleUpdateClicked catches.
        /// </summary>
        protected async Task<bool> ProcessUpdateRequest()
        {
            bool isSuccessful = false;
            bool isEmailSend = false;

            AccountDetail premiseData = ApplicationState!.SelectedPremise!;
            // Both dates are normalized to yyyy-MM-dd so that the equality check further down
            // compares one format. A null or unparseable value becomes an empty string.
            _oldEffectiveDate = DateTime.TryParse(premiseData.pendingDate, out var oldEffectiveDate) ? oldEffectiveDate.ToString("yyyy-MM-dd") : string.Empty;
            _newEffectiveDate = DateTime.TryParse(ApplicationState.UpdateInputData.TransferDate, out var newEffectiveDate) ? newEffectiveDate.ToString("yyyy-MM-dd") : string.Empty;

            try
            {
                var rawEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress();
                // TitleCompany in the audit gets this address with null turned into empty, while
                // EmailAddress and the comment keep the raw value.
                string emailAddress = rawEmailAddress ?? "";

                var title = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();
                //Track an audit
                Audit audit = new()
                {
                    SearchCriteria = null,
                    Action = nameof(Constants.ActionTypes.UPDATE),
                    SessionId = ApplicationState.SessionId,
                    PremiseId = !string.IsNullOrEmpty(ApplicationState.SelectedPremise!.premiseId) ? ApplicationState.SelectedPremise.premiseId : string.Empty,
                    AccountId = !string.IsNullOrEmpty(ApplicationState.SelectedPremise.accountId) ? ApplicationState.SelectedPremise.accountId : string.Empty,
                    TitleCompany = emailAddress,
                    UserId = string.Empty,
                    EmailAddress = rawEmailAddress,
                    Comment = $"User: {rawEmailAddress} from: '{title}' requested a transfer of service to be updated from effective date {_oldEffectiveDate} to {_newEffectiveDate}"
                };
               
                // The audit is written before anything changes, so a failed audit stops the whole
                // update.
                await AddAudit(audit);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to log audit info");
            }

            EmailDetail? emailData;

            try
            {
                // A non-success status becomes an exception here. A successful response whose JSON
                // body is null yields null, and the email step below is then skipped.
                emailData = await GetEmailData(premiseData.premiseId, premiseData.accountId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to get customer email information");
            }

            try
            {
                var titleCompanyName = ApplicationState.AuthenticationStateData.User.GetTitleCompanyName();
                // If either date failed to parse, the characteristic update is skipped yet
                // isSuccessful is still set to true, so the emails still go out. A null emailData
                // skips it too, and the null check below then returns false.
                if (!string.IsNullOrEmpty(_oldEffectiveDate) && !string.IsNullOrEmpty(_newEffectiveDate) && emailData != null)
                {
                    // Example: when the pending date and the requested date normalize to the same
                    // string, CompareTo returns 0 and only an information message is logged.
                    if (_oldEffectiveDate.CompareTo(_newEffectiveDate) != 0)
                    {
                        await ProcessPremiseCharacteristics(titleCompanyName!, emailData.premiseId, _oldEffectiveDate, _newEffectiveDate);
                    }
                    else
                    {
                        Logger.LogInformation($"Effective dates is the same, NO premise characteristic update required");
                    }
                }

                isSuccessful = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                throw new Exception("Error occurred while trying to update premise characteristic values");
            }
            if (emailData != null && premiseData != null)
            {
                try
                {
                    if (isSuccessful)
                    {
                        var title = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();

                        // Most form fields hold fixed filler values. The ones that vary are the
                        // title description, the confirmation address typed into this modal, the
                        // requestor's email, and today's date in MM/dd/yyyy form.
                        TransferOfServiceFormInput transferInput = new()
                        {
                            TitleCompany = title!,
                            TitleCompanyDescription = title,
                            ConfirmationEmailAddress = _updateRequestInput.EmailAddress,
                            RequestorFullName = title!,
                            RequestorEmailAddress = ApplicationState.AuthenticationStateData.User.GetEmailAddress(),
                            TransferServiceDate = DateTime.Now.ToString("MM/dd/yyyy"),
                            BuyerName = "Update Request",
                            BuyerPhoneNumber = "555-555-0100",
                            SellerName = "Update Request",
                            SellerPhoneNumber = "555-555-0100",
                            PremiseMultiUnitValue = "0",
                            AllPremiseUnitsAreSelling = "N/A",
                            AnswerNotAllUnitsSelling = "N/A",
                            FinalBillDeliveryOptions = "Postal",

                            BuyerMailingAddressData = new() { AddressLine1 = "DUMMIES ADDRESS", City = "DUMMIES CITY", State = "CO", ZipCode = "00000" },
                            FinalBillMailingAddressData = new() { AddressLine1 = "DUMMIES ADDRESS", City = "DUMMIES CITY", State = "CO", ZipCode = "00000" },
                        };

                        // The selected premise's pending date is changed in application state
                        // before the email request is built, so the email carries the new date.
                        // The change stays in the state after this method returns.
                        ApplicationState.SelectedPremise.pendingDate = _newEffectiveDate;
                        emailData.EmailType = "Update";
                        emailData.requestType = "Update to Transfer Request";

                        var request = new MandrilSendEmailRequest
                        {
                            TransferOfServiceFormInput = transferInput,
                            PremiseData = ApplicationState.SelectedPremise,
                            EmailData = emailData
                        };

                        // The same request object is sent twice: first with EmailType "Update",
                        // then with "Confirmation". Because emailData is changed in place, the
                        // request already points at it, and only the second send's result is
                        // returned.
                        isEmailSend = await SendEmail(request);

                        emailData.EmailType = "Confirmation";
                        request.EmailData = emailData;

                        isEmailSend = await SendEmail(request);

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, ex.Message);
                    throw new Exception("Error occurred while trying to send email");
                }
            }
            else
            {
                Logger.LogWarning($"Email Data and Account Data is null/empty so no email send");
            }

            return isEmailSend;
        }

        /// <summary>
        /// Moves the transfer characteristic by deleting the entry at the old date and then adding
        /// one at the new date. If the delete succeeds and the add fails, the entry at the old date
        /// is added back, and the exception carries the response body.
        /// </summary>
        protected async Task ProcessPremiseCharacteristics(string titleCompany, string premiseId, string oldEffectiveDate, string newEffectiveDate)
        {
            // The delete payload and the add payload differ only in TransactionType and
            // EffectiveDate. Both target the same premise and characteristic type.
            EntityCharacteristic postDeleteData = new()
            {
                TransactionType = "delete",
                SessionId = ApplicationState!.SessionId,
                EntityId = premiseId,
                Type = "TRANOFSV",
                EffectiveDate = oldEffectiveDate,
                OverrideEffectiveDate = "N"
            };

            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");
            var apiResponse = await httpClient.PostAsJsonAsync("premcharupdate", postDeleteData);

            if (!apiResponse.IsSuccessStatusCode)
            {
                var errorResult = await apiResponse.Content.ReadAsStringAsync();
                throw new Exception(errorResult);
            }

            EntityCharacteristic postAddData = new()
            {
                TransactionType = "add",
                SessionId = ApplicationState.SessionId,
                EntityId = premiseId,
                Type = "TRANOFSV",
                EffectiveDate = newEffectiveDate,
                OverrideEffectiveDate = "N"
            };

            apiResponse = await httpClient.PostAsJsonAsync("premcharupdate", postAddData);

            if (!apiResponse.IsSuccessStatusCode)
            {
                var errorResult = await apiResponse.Content.ReadAsStringAsync();
                // The delete payload is reused with its type switched to add, which re-creates the
                // entry at the old date.
                postDeleteData.TransactionType = "add";
                await httpClient.PostAsJsonAsync("premcharupdate", postDeleteData);
                throw new Exception(errorResult);
            }
        }

        /// <summary>
        /// The account, premise and session identifiers travel as headers on a GET request. A
        /// non-success status throws with the response body as the message, and
        /// ProcessUpdateRequest logs that exception and replaces it with its own.
        /// </summary>
        protected async Task<EmailDetail?> GetEmailData(string premiseId, string accountId)
        {
            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");
            var message = new HttpRequestMessage(HttpMethod.Get, "tosquery/emailfhd");
            message.Headers.Add("acctId", accountId);
            message.Headers.Add("premId", premiseId);
            message.Headers.Add("sessionId", ApplicationState!.SessionId);
            var apiResponse = await httpClient.SendAsync(message);
            EmailDetail? emailDetails;

            if (!apiResponse.IsSuccessStatusCode)
            {
                var errorResult = await apiResponse.Content.ReadAsStringAsync();
                throw new Exception(errorResult);
            }
            else
            {
                emailDetails = await apiResponse.Content.ReadFromJsonAsync<EmailDetail>();
            }
            return emailDetails;
        }

    }
}
