/*
 * Shows and edits a pending transfer of service, with form inputs bound directly to
 * ApplicationState.UpdateInputData and a loading card shown until the first render completes.
 * After the first render it stores a hash of the serialized input data. On a valid submit it
 * computes a second hash and opens UpdateRequestComponentModal, passing both hashes to it. The
 * modal returns an email address through its callback, and the component then closes it.
 * PopulateDataFields and GetAccountData load account details from the web API by account and
 * premise id, format them, and publish them as ApplicationState.SelectedPremise.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using BELMEZA.TOS.Shared;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.RCL.Shared.Chrome;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.RCL.Components.Home.Shared;
using BELMEZA.TOS.Web.RCL.Components.JQuery;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer
{
    public class PendingTransferUpdateComponent : PageComponentBase
    {
        #region "Private Fields"

        /// <summary>
        /// Replaced by the API result in PopulateDataFields, which formats its amounts and address
        /// and then assigns it to ApplicationState.SelectedPremise.
        /// </summary>
        AccountDetail _premise = new AccountDetail();
        /// <summary>
        /// Filled from the pending premise fields in PopulateDataFields and used there only to
        /// build PremiseFullAddress.
        /// </summary>
        PropertyAddress _propertyAddress = new PropertyAddress();
        /// <summary>
        /// Built in OnInitialized over the same UpdateInputData object the EditForm uses as its
        /// Model. HandleUpdateClicked validates through this instance, not through the EditContext
        /// passed to OnValidSubmit.
        /// </summary>
        EditContext _editContext;
        /// <summary>
        /// While true, the form renders a disabled "Saving..." submit button instead of "Save".
        /// </summary>
        bool _isSaving = false;
        /// <summary>
        /// Stays empty until the first-render hash succeeds. It is passed to the modal as
        /// OldHashValue.
        /// </summary>
        string _oldRecordHashValue = "";
        /// <summary>
        /// Set only after validation passes in HandleUpdateClicked. It is passed to the modal as
        /// NewHashValue.
        /// </summary>
        string _newRecordHashValue = "";
        /// <summary>
        /// Written only by OnModalAfterUpdated from the modal's callback argument.
        /// </summary>
        string? _confirmationEmailAddress;

        #endregion

        #region "Component Properties"

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it stays null until a render
        /// runs past the loading branch. Open and Close calls depend on that render having
        /// happened.
        /// </summary>
        UpdateRequestComponentModal _updateRequestModal { get; set; }

        #endregion

        #region "Component Rendering"

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitleBox>(0);
            builder.AddAttribute(1, "TitleHeading", "Pending Transfer of Service Information");
            builder.CloseComponent();

            // The early return leaves the form, account panel and modal out of the tree, so no
            // modal reference exists while loading.
            if (_isLoading)
            {
                builder.OpenComponent<LoadingIndicatorCard>(2);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-body");
            builder.AddMarkupContent(11, "<h4 class=\"header-title\">Pending Request Details</h4>");
            builder.OpenComponent<EditForm>(12);
            builder.AddAttribute(13, "Model", ApplicationState.UpdateInputData);
            builder.AddAttribute(14, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleUpdateClicked));
            // The lambda ignores the EditContext argument and converts BuildFormContent to the
            // RenderFragment. That fragment gets its own builder, so its sequence numbers (16 to
            // 130) do not clash with the ones used here.
            builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The numbering resumes at 131 because 16 to 130 are taken by BuildFormContent and its
            // helpers.
            builder.OpenComponent<AccountInformation>(131);
            builder.AddAttribute(132, "Premise", ApplicationState.SelectedPremise);
            builder.AddAttribute(133, "PropertyAddress", ApplicationState.SelectedPropertyAddress);
            builder.CloseComponent();

            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "mb-3");
            builder.OpenElement(136, "button");
            builder.AddAttribute(137, "type", "button");
            builder.AddAttribute(138, "class", "btn btn-secondary");
            builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackClicked));
            builder.AddContent(140, "Back");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<UpdateRequestComponentModal>(142);
            builder.AddAttribute(143, "OldHashValue", _oldRecordHashValue);
            builder.AddAttribute(144, "NewHashValue", _newRecordHashValue);
            builder.AddAttribute(145, "OnChangedCallback", EventCallback.Factory.Create<string>(this, OnModalAfterUpdated));
            // Runs each time this component is rendered, keeping _updateRequestModal pointed at
            // the live modal instance.
            builder.AddComponentReferenceCapture(146, value => { _updateRequestModal = (UpdateRequestComponentModal)value; });
            builder.CloseComponent();
        }

        void BuildFormContent(RenderTreeBuilder builder)
        {
            // Adds data-annotation validation to the form's cascaded EditContext, which the
            // ValidationMessage components below read from.
            builder.OpenComponent<DataAnnotationsValidator>(16);
            builder.CloseComponent();

            // Transfer date and name
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row mb-3");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-2");
            builder.AddMarkupContent(22, "<label class=\"form-label\">Transfer Date</label>");
            builder.OpenComponent<DatePickerComponent>(23);
            builder.AddAttribute(24, "Format", "MM-dd-yyyy");
            builder.AddAttribute(25, "DisplayWithFilteredDate", true);
            builder.AddAttribute(26, "Value", ApplicationState.UpdateInputData.TransferServiceDateTime);
            // The picker writes straight into the shared input model, so edits count toward the
            // hash taken at submit.
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { ApplicationState.UpdateInputData.TransferServiceDateTime = value; }));
            builder.CloseComponent();
            AddValidationMessage(builder, 29, () => ApplicationState.UpdateInputData.TransferDate);
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-md-3");
            builder.AddMarkupContent(36, "<label class=\"form-label\">Name</label>");
            // AddTextInput uses seven consecutive sequence numbers, here 37 through 43. The next
            // free slot is 45, used by the following validation message.
            AddTextInput(builder, 37, "40", "eg: JOHN DOE",
                ApplicationState.UpdateInputData.Name,
                value => { ApplicationState.UpdateInputData.Name = value; },
                () => ApplicationState.UpdateInputData.Name);
            // AddValidationMessage uses four numbers from its start, here 45 through 48, which
            // stay below the 50 used for the next row.
            AddValidationMessage(builder, 45, () => ApplicationState.UpdateInputData.Name);
            builder.CloseElement();
            builder.CloseElement();

            // Mailing address
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row mb-3");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-md-6");
            builder.AddMarkupContent(54, "<label class=\"form-label\">Mailing Address</label>");
            AddTextInput(builder, 55, "40", "eg: 123123 MAIN ST",
                ApplicationState.UpdateInputData.MailingAddress,
                value => { ApplicationState.UpdateInputData.MailingAddress = value; },
                () => ApplicationState.UpdateInputData.MailingAddress);
            AddValidationMessage(builder, 63, () => ApplicationState.UpdateInputData.MailingAddress);
            builder.CloseElement();
            builder.CloseElement();

            // Mailing city, state and postal
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "row mb-3");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "col-md-4");
            builder.AddMarkupContent(72, "<label class=\"form-label\">Mailing City</label>");
            AddTextInput(builder, 73, "40", "eg: DENVER",
                ApplicationState.UpdateInputData.MailingCity,
                value => { ApplicationState.UpdateInputData.MailingCity = value; },
                () => ApplicationState.UpdateInputData.MailingCity);
            AddValidationMessage(builder, 81, () => ApplicationState.UpdateInputData.MailingCity);
            builder.CloseElement();

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "col-md-2");
            builder.AddMarkupContent(88, "<label class=\"form-label\">Mailing State</label>");
            // InputSelect needs Value, ValueChanged and ValueExpression together. ValueExpression
            // tells the EditContext which model field this control represents.
            builder.OpenComponent<InputSelect<string>>(89);
            builder.AddAttribute(90, "id", "buyerManuallyEnterState");
            builder.AddAttribute(91, "class", "form-select");
            builder.AddAttribute(92, "Value", ApplicationState.UpdateInputData.MailingState);
            builder.AddAttribute(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ApplicationState.UpdateInputData.MailingState = value; }));
            builder.AddAttribute(94, "ValueExpression", (Expression<Func<string>>)(() => ApplicationState.UpdateInputData.MailingState));
            // The options come from BuildStateOptions, which runs inside the select's own child
            // fragment.
            builder.AddAttribute(95, "ChildContent", (RenderFragment)BuildStateOptions);
            builder.CloseComponent();
            AddValidationMessage(builder, 101, () => ApplicationState.UpdateInputData.MailingState);
            builder.CloseElement();

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "col-md-3");
            builder.AddMarkupContent(108, "<label class=\"form-label\">Mailing Postal</label>");
            AddTextInput(builder, 109, "10", "eg: 99999 or 99999-9999",
                ApplicationState.UpdateInputData.MailingPostal,
                value => { ApplicationState.UpdateInputData.MailingPostal = value; },
                () => ApplicationState.UpdateInputData.MailingPostal);
            AddValidationMessage(builder, 117, () => ApplicationState.UpdateInputData.MailingPostal);
            builder.CloseElement();
            builder.CloseElement();

            // Form buttons
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "mb-3");
            builder.OpenElement(124, "button");
            builder.AddAttribute(125, "type", "button");
            builder.AddAttribute(126, "class", "btn btn-secondary");
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelClicked));
            builder.AddContent(128, "Cancel");
            builder.CloseElement();
            // Both variants are submit buttons, so a click goes through the EditForm's validation
            // before OnValidSubmit runs. The disabled class only changes how the button looks.
            if (_isSaving)
            {
                builder.AddMarkupContent(129, "<button type=\"submit\" class=\"btn btn-primary disabled\" style=\"margin-left:6px;\">Saving...</button>");
            }
            else
            {
                builder.AddMarkupContent(130, "<button type=\"submit\" class=\"btn btn-primary\" style=\"margin-left:6px;\">Save</button>");
            }
            builder.CloseElement();
        }

        void BuildStateOptions(RenderTreeBuilder builder)
        {
            // The placeholder option has an empty value, so choosing it binds an empty state. When
            // USStateList is null, this is the only option.
            builder.AddMarkupContent(96, "<option value>---</option>");
            if (ApplicationState.USStateList != null)
            {
                foreach (USState state in ApplicationState.USStateList)
                {
                    // Reusing the same sequence numbers on each loop pass is the normal Blazor
                    // pattern for repeated content.
                    builder.OpenElement(97, "option");
                    builder.AddAttribute(98, "value", state.Value);
                    builder.AddContent(99, state.Name);
                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// Opens an InputText with the given value and setter, using sequence through sequence+6.
        /// Callers must leave at least seven numbers before their next frame. MaxLength is passed
        /// through as a string attribute.
        /// </summary>
        void AddTextInput(RenderTreeBuilder builder, int sequence, string maxLength, string placeholder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<InputText>(sequence);
            builder.AddAttribute(sequence + 1, "class", "form-control");
            builder.AddAttribute(sequence + 2, "MaxLength", maxLength);
            builder.AddAttribute(sequence + 3, "placeholder", placeholder);
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            // InputText requires ValueExpression to build the field identifier that validation
            // messages match against.
            builder.AddAttribute(sequence + 6, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a ValidationMessage for the given field in a styled div, using sequence through
        /// sequence+3.
        /// </summary>
        static void AddValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "text-danger mt-1");
            builder.OpenComponent<ValidationMessage<string>>(sequence + 2);
            builder.AddAttribute(sequence + 3, "For", field);
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion

        #region "Component Overrides"

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            // Runs before any render, so _editContext exists by the time the Save button can be
            // clicked.
            _editContext = new EditContext(ApplicationState.UpdateInputData);
        }

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This block runs only once, after the loading card has been shown.
            if (firstRender)
            {
                try
                {
                    // If this call throws, the hash line is skipped and _oldRecordHashValue stays
                    // empty.
                    await SetNavLinkToActive("homeNavLink");

                    // Get record hashcode value 
                    _oldRecordHashValue = Util.GetDeterministicHashCode(Util.SerializeObject(ApplicationState.UpdateInputData)).ToString();
                }
                catch (Exception ex)
                {
                    // Any failure is logged and shown as a danger modal, and the finally block
                    // still ends the loading state.
                    Logger.LogError(ex, ex.Message);
                    var modalOptions = new BlazorBootstrap.ModalOption
                    {
                        Title = "Error",
                        Message = ApplicationState.ErrorConfiguration.Message.Two,
                        Type = BlazorBootstrap.ModalType.Danger,
                        Size = BlazorBootstrap.ModalSize.Regular,
                        IsVerticallyCentered = true
                    };
                    await ModalService.ShowAsync(modalOptions);
                }
                finally
                {
                    // A first render does not re-render by itself after this method changes state.
                    // Without StateHasChanged the loading card would remain on screen.
                    _isLoading = false;
                    StateHasChanged();
                }
            }
        }

        #endregion

        #region "Component Events"

        /// <summary>
        /// Stores the email address reported by the modal, then closes the modal through the
        /// captured reference.
        /// </summary>
        void OnModalAfterUpdated(string emailAddress)
        {
            _confirmationEmailAddress = emailAddress;
            _updateRequestModal.Close();
        }

        /// <summary>
        /// Bound to OnValidSubmit as a plain Action, so the EditForm does not await it. Errors are
        /// therefore caught and reported here rather than passed to the caller.
        /// </summary>
        async void HandleUpdateClicked()
        {
            try
            {
                // Not sure why, but this flag has to be here.  Since this method is called from the EditForm,
                // and even though it doesn't directly call an async method, it acts like it OR because the assigned method
                // is bounded to async, Blazor does not update the component until a state has changed OR StateHasBeenChanged()
                // is invoked.
                _isSaving = true;
                // If validation fails, no new hash is computed and the modal stays closed. The
                // finally block still clears _isSaving.
                if (_editContext.Validate())
                {
                    // This uses the same serialize-then-hash steps as the first-render value.
                    // Unchanged input therefore gives a NewHashValue equal to OldHashValue.
                    _newRecordHashValue = Util.GetDeterministicHashCode(Util.SerializeObject(ApplicationState.UpdateInputData)).ToString();
                    // Relies on the modal reference captured during render. The modal receives the
                    // new hash on the re-render that StateHasChanged in the finally block
                    // triggers.
                    _updateRequestModal.Open();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                // Same error modal as the first-render path, using the configured message text.
                var modalOptions = new BlazorBootstrap.ModalOption
                {
                    Title = "Error",
                    Message = ApplicationState.ErrorConfiguration.Message.Two,
                    Type = BlazorBootstrap.ModalType.Danger,
                    Size = BlazorBootstrap.ModalSize.Regular,
                    IsVerticallyCentered = true
                };
                await ModalService.ShowAsync(modalOptions);
            }
            finally
            {
                // Runs on every path, including failed validation and errors, so the Save button
                // is always restored.
                _isSaving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Goes back to the home route.
        /// </summary>
        void HandleBackClicked()
        {
            Navigation.NavigateTo("/");
        }

        void HandleCancelClicked()
        {
            // Returns to the pending transfer route and discards edits without validating or
            // saving.
            Navigation.NavigateTo("/pendingtransfer");
        }

        /// <summary>
        /// Retrieves the account data from the web API and fills in the premise and property address fields
        /// </summary>
        /// <returns></returns>
        protected async Task PopulateDataFields()
        {
            //  Fill in the data fields
            _premise = await GetAccountData();

            // Convert the amounts to $
            _premise.currentAmount = !string.IsNullOrEmpty(_premise.currentAmount) ? decimal.Parse(_premise.currentAmount).ToString("C") : _premise.currentAmount;
            // decimal.Parse uses the current culture and throws on non-numeric text. For example,
            // "1234.5" becomes "$1,234.50" under an en-US culture. Null or empty values are kept
            // as they are.
            _premise.lastBillAmount = !string.IsNullOrEmpty(_premise.lastBillAmount) ? decimal.Parse(_premise.lastBillAmount).ToString("C") : _premise.lastBillAmount;
            _premise.highestAmount = !string.IsNullOrEmpty(_premise.highestAmount) ? decimal.Parse(_premise.highestAmount).ToString("C") : _premise.highestAmount;

            // Init PropertyAddress
            _propertyAddress.addressLine1 = _premise.pendingPremiseMail;
            // City and mailing line are copied unchanged from the pending premise fields.
            _propertyAddress.city = _premise.pendingPremiseCity;
            // Only a postal value of exactly 9 characters after trimming is split, so "802021234"
            // shows as "80202-1234". Other lengths, and a null or empty value, are kept as they are.
            _propertyAddress.postal = !string.IsNullOrEmpty(_premise.pendingPremisePostal) && _premise.pendingPremisePostal.Trim().Length == 9 ? _premise.pendingPremisePostal.Trim().Substring(0, 5) + "-" + _premise.pendingPremisePostal.Trim().Substring(5, 4) : _premise.pendingPremisePostal;
            // A null or empty unit count becomes string.Empty.
            _propertyAddress.unit = !string.IsNullOrEmpty(_premise.numberUnits) ? _premise.numberUnits : string.Empty;
            // The state is fixed as CO. For example, address "1 MAIN ST", city "DENVER" and postal
            // "80202-1234" give "1 MAIN ST DENVER, CO 80202-1234".
            _premise.PremiseFullAddress = $"{_propertyAddress.addressLine1} {_propertyAddress.city}, CO {_propertyAddress.postal}";

            // Check if the service order date is null then it should default be from the pending request data.
            if (string.IsNullOrEmpty(_premise.pendingDate) && !string.IsNullOrEmpty(ApplicationState.SelectedPendingRequest.effectiveDate))
            {
                // The effective date of the selected pending request fills the pending date only
                // when the account data has none.
                _premise.pendingDate = ApplicationState.SelectedPendingRequest.effectiveDate;
            }

            // Set the global client properties
            ApplicationState.SelectedPremise = _premise;
        }

        /// <summary>
        /// Calls the web API to retrieve account information
        /// </summary>
        /// <returns></returns>
        protected async Task<AccountDetail> GetAccountData()
        {
            // Both ids come from ApplicationState.SelectedPendingRequest, which must be set before
            // this is called.
            var accountId = ApplicationState.SelectedPendingRequest.accountId;
            var premiseId = ApplicationState.SelectedPendingRequest.premiseId;

            // Create a client for the request
            var client = HttpClientFactory.CreateClient("TOSWebApi");

            // Create the request
            var request = new HttpRequestMessage(HttpMethod.Get, "tosquery/account3");

            // Add the content to the request
            request.Headers.Add("premId", premiseId);
            // Ids and session are sent as request headers rather than in the query string or body.
            request.Headers.Add("acctId", accountId);
            request.Headers.Add("sessionId", ApplicationState.SessionId);

            // Send the request
            HttpResponseMessage response = await client.SendAsync(request);

            // Some entities do not come back with Account and Premise Information.  An error will occur.  This is expected.
            AccountDetail model;

            // A failed status throws with the response body as the message, so callers get the
            // back-end's error text.
            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status throws with the raw response body as the message.
                // PopulateDataFields does not catch this, so the exception reaches its caller.
                throw new Exception(await response.Content.ReadAsStringAsync());
            }

            // Json response from BFF
            model = await response.Content.ReadFromJsonAsync<AccountDetail>();

            // A JSON body of null deserializes to null here, and PopulateDataFields would then
            // fail when it reads the amounts.
            return model;
        }

        #endregion
    }
}
