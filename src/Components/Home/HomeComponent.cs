/*
 * Renders the portal's home page as a Blazor component whose render tree is built in code: a
 * premise search form, a table of pending transfer requests, a table of search results and a
 * privacy statement modal. Page data lives in the shared ApplicationState rather than in the
 * component, so the form binds to ApplicationState.SearchCriteriaInput and both tables read lists
 * stored there. After the first render the component loads configuration and pending requests,
 * leaves for another page when the application is unavailable, and opens the privacy modal if it
 * has not been accepted. A search first asks the web API for the user's search limit and may send
 * a search-limit email; only then does it audit and run the premise query. Selecting a result
 * loads account detail and moves on to the service information page, while selecting a pending
 * request navigates by its flag and dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;
using BELMEZA.TOS.Shared.RCL;
using BELMEZA.TOS.Shared.RCL.Shared;
using BELMEZA.TOS.Shared.RCL.Shared.Chrome;
using BELMEZA.TOS.Shared.RCL.Shared.Modals;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.RCL.Components.Home.Shared;
using BELMEZA.TOS.Web.Shared;
using BELMEZA.TOS.Web.Shared.Extensions;
using BELMEZA.TOS.Web.Shared.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Net.Http.Headers;
using BlazorBootstrap;


namespace BELMEZA.TOS.Web.RCL.Components.Home
{
    /// <summary>
    /// ApplicationState, ApplicationStateService, Navigation, Logger, ModalService,
    /// HttpClientFactory, _isLoading, SetNavLinkToActive, SendEmail and AddAudit are not declared
    /// in this class and come through PageComponentBase. Rendering is hand-written, so each
    /// sequence number passed to the builder is a fixed constant tied to its place in the code.
    /// Blazor's diffing compares these numbers between renders, so any new frame needs its own
    /// number.
    /// </summary>
    public class HomeComponent : PageComponentBase
    {
        /// <summary>
        /// Read only in OnInitializedAsync, and only when ApplicationState has no cached
        /// authentication state yet.
        /// </summary>
        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; }

        

        /// <summary>
        /// Holds the state fetched during initialization. The rest of the component reads the value
        /// stored in ApplicationState.AuthenticationStateData instead.
        /// </summary>
        private AuthenticationState _authState;

        /// <summary>
        /// One instance for the component's lifetime. PopulateDataFields overwrites its fields on
        /// every result selection, and HandleSelectSearchResult places this same object into
        /// ApplicationState.SelectedPropertyAddress.
        /// </summary>
        private PropertyAddress _propertyAddress = new PropertyAddress();

        /// <summary>
        /// True while HandleSearchClicked runs. BuildSearchForm reads it to show the Searching...
        /// label in place of Search.
        /// </summary>
        private bool _isSearching = false;

        /// <summary>
        /// Set by the component reference capture when the privacy modal is rendered.
        /// BuildRenderTree returns before reaching the modal while _isLoading is true, so this
        /// stays null until a render after loading has finished.
        /// </summary>
        private CustomerPrivacyComponentModal _customerPrivacy { get; set; }

        /// <summary>
        /// Builds the whole page on every render. While _isLoading is true, only the title box and
        /// a loading indicator are emitted. Otherwise the page has a row holding the search form
        /// card and the pending requests card, a second row holding the search results card, and
        /// then the privacy modal. Both tables and their empty-state messages depend only on
        /// ApplicationState lists, so replacing a list and re-rendering is all it takes to update
        /// them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitleBox>(0);
            builder.AddAttribute(1, "TitleHeading", "Transfer of Service Portal");
            builder.CloseComponent();

            // Returning here also skips the modal, so _customerPrivacy cannot be captured until a
            // later render after loading ends.
            if (_isLoading)
            {
                builder.OpenComponent<LoadingIndicatorCard>(2);
                builder.CloseComponent();
                return;
            }

            // This row is closed only after the pending requests card. The search card and the
            // pending card therefore sit side by side in it at xl widths and stack at md widths.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");

            // search criteria card
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-xl-6 col-md-12");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-body");
            builder.AddMarkupContent(11, "<h4 class=\"header-title\">Premise Search Criteria</h4>\r\n<p class=\"text-muted font-14 mb-3\"></p>");
            builder.OpenElement(12, "div");
            builder.OpenComponent<EditForm>(13);
            // Inputs write straight into ApplicationState.SearchCriteriaInput, not into component
            // fields, so the typed values outlive this component instance for as long as that
            // state object does.
            builder.AddAttribute(14, "Model", ApplicationState.SearchCriteriaInput);
            // OnValidSubmit fires only after the DataAnnotationsValidator inside the form finds no
            // errors. Invalid input shows messages under the fields and never reaches
            // HandleSearchClicked.
            builder.AddAttribute(15, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Action(HandleSearchClicked)));
            // The EditContext passed in by EditForm is ignored here; BuildSearchForm reads its
            // values and the _isSearching flag directly.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildSearchForm(formBuilder)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // pending requests card
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-xl-6 col-md-12");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "card");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card-body");
            builder.AddMarkupContent(26, "<h4 class=\"header-title\">Pending Requested Transfers</h4>\r\n<p class=\"text-muted font-14 mb-3\"></p>");

            // An empty list shows the no-requests message instead of the table.
            if (ApplicationState.PendingRequests.Any())
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "table-responsive");
                builder.OpenElement(29, "table");
                builder.AddAttribute(30, "class", "table mb-0");
                builder.AddAttribute(31, "style", "max-height:316px;");
                builder.AddMarkupContent(32, "<thead class=\"table-light\"><tr><th>Address</th><th>City</th><th>Zip Code</th><th>Transfer Date</th></tr></thead>");
                builder.OpenElement(33, "tbody");

                // Each row shows the clickable display text plus city, zip and effective date
                // exactly as the API returned them; no date formatting happens here.
                foreach (PendingRequest pendingRequest in ApplicationState.PendingRequests)
                {
                    builder.OpenElement(34, "tr");

                    builder.OpenElement(35, "td");
                    builder.AddAttribute(36, "class", "clickable text-info");
                    // The foreach variable is fresh on each iteration, so every row's click
                    // handler captures its own request rather than the last one in the list.
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelectPendingRequest(pendingRequest)));
                    builder.OpenElement(38, "ins");
                    builder.AddContent(39, pendingRequest.urlDisplayText);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(40, "td");
                    builder.AddContent(41, pendingRequest.city);
                    builder.CloseElement();

                    builder.OpenElement(42, "td");
                    builder.AddContent(43, pendingRequest.postal);
                    builder.CloseElement();

                    builder.OpenElement(44, "td");
                    builder.AddContent(45, pendingRequest.effectiveDate);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(46, "<p class=\"mt-3\">No Pending requests found</p>");
            }

            // These four closes end the body, card and column of the pending card, and then the
            // shared row that was opened before the search card.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // search results card
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-12");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "card");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "card-body");
            builder.AddMarkupContent(58, "<h4 class=\"header-title\">Search Results</h4>\r\n<p class=\"text-muted font-14 mb-3\"></p>");

            // GetSearchData replaces SearchPremiseResults and Clear resets it to an empty list.
            // The empty case shows a hint that points the user to the pending requests table.
            if (ApplicationState.SearchPremiseResults.Any())
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "table-responsive");
                builder.OpenElement(61, "table");
                builder.AddAttribute(62, "class", "table mb-0");
                builder.AddAttribute(63, "style", "max-height:316px;");
                builder.AddMarkupContent(64, "<thead class=\"table-light\"><tr><th>Address</th><th>City</th><th>Zip Code</th><th>Account Id</th><th>Name(s)</th></tr></thead>");
                builder.OpenElement(65, "tbody");

                foreach (SearchPremiseResult searchPremiseResult in ApplicationState.SearchPremiseResults)
                {
                    builder.OpenElement(66, "tr");

                    builder.OpenElement(67, "td");
                    builder.AddAttribute(68, "class", "clickable text-info");
                    // Clicking the address cell starts HandleSelectSearchResult, which fetches
                    // account detail before navigating. There is a network round trip between the
                    // click and the page change.
                    builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelectSearchResult(searchPremiseResult)));
                    builder.OpenElement(70, "ins");
                    builder.AddContent(71, searchPremiseResult.urlDisplayText);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(72, "td");
                    builder.AddContent(73, searchPremiseResult.city);
                    builder.CloseElement();

                    builder.OpenElement(74, "td");
                    builder.AddContent(75, searchPremiseResult.postal);
                    builder.CloseElement();

                    builder.OpenElement(76, "td");
                    builder.AddContent(77, searchPremiseResult.accountId);
                    builder.CloseElement();

                    builder.OpenElement(78, "td");
                    builder.AddContent(79, searchPremiseResult.primaryName);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(80, "<p class=\"mt-3\">No eligible premise found. If previously submitted by your title company, check Pending Requested Transfers</p>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The modal is emitted on every render after loading but is opened only from
            // OnAfterRenderAsync. The user's accept or decline choice arrives through
            // OnChangedCallback.
            builder.OpenComponent<CustomerPrivacyComponentModal>(90);
            builder.AddAttribute(91, "Title", "Information");
            builder.AddAttribute(92, "Message", "As a representative of the Title Company listed above, I certify that the identity of the buyer(s) has/have been verified and that I am duly authorized to request a transfer of water service on behalf of the buyer(s). I further represent that I am accessing this site for the sole purpose of facilitating water service transfer to the buyer(s) and understand that any and all information made available through this site may not be used for any other purpose without the express permission of the buyer(s).");
            builder.AddAttribute(93, "OnChangedCallback", EventCallback.Factory.Create<bool>(this, new Action<bool>(CustomerPrivacyAfterUserAcceptClicked)));
            // Captures the rendered modal instance so that OnAfterRenderAsync and the callback can
            // call Open and Close on it.
            builder.AddComponentReferenceCapture(94, value => _customerPrivacy = (CustomerPrivacyComponentModal)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the EditForm's contents: the validator, the street row, the unit row, the
        /// city/state/zip row and the Clear and Search buttons. Each bound field receives its
        /// current value, a setter into ApplicationState.SearchCriteriaInput and an expression
        /// naming the same property. All three must refer to the same property, or edits and
        /// validation messages attach to different fields.
        /// </summary>
        private void BuildSearchForm(RenderTreeBuilder builder)
        {
            SearchCriteria criteria = ApplicationState.SearchCriteriaInput;

            // Hooks the data annotation attributes on SearchCriteria into the EditContext. This is
            // what lets OnValidSubmit block submission and lets ValidationMessage show errors.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            // street row
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row mb-3");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-3");
            builder.AddMarkupContent(5, "<label class=\"form-label\">Street Number</label><code>*</code>");
            // The trailing true turns browser autocomplete off for this field only; the other text
            // inputs keep the browser default.
            BuildTextInput(builder, "eg: 123123", criteria.StreetNumber, value => ApplicationState.SearchCriteriaInput.StreetNumber = value, () => ApplicationState.SearchCriteriaInput.StreetNumber, true);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-2");
            builder.AddMarkupContent(8, "<label class=\"form-label\">Predirectional</label>");
            // The first option has an empty value attribute, so picking --- stores an empty string
            // in StreetPrefix. The other options have no value attribute and submit their text,
            // for example N.
            BuildSelect(builder, criteria.StreetPrefix, value => ApplicationState.SearchCriteriaInput.StreetPrefix = value, () => ApplicationState.SearchCriteriaInput.StreetPrefix,
                "<option value>---</option>" +
                "<option>N</option>" +
                "<option>S</option>" +
                "<option>E</option>" +
                "<option>W</option>");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-md-5");
            builder.AddMarkupContent(11, "<label class=\"form-label\">Street Name</label><code>*</code>");
            BuildTextInput(builder, "eg: MAIN", criteria.StreetName, value => ApplicationState.SearchCriteriaInput.StreetName = value, () => ApplicationState.SearchCriteriaInput.StreetName);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-2");
            builder.AddMarkupContent(14, "<label class=\"form-label\">Type</label>");
            // Here every option has a value, so StreetType stores the upper-case code, such as
            // AVE, while the list shows Ave.
            BuildSelect(builder, criteria.StreetType, value => ApplicationState.SearchCriteriaInput.StreetType = value, () => ApplicationState.SearchCriteriaInput.StreetType,
                "<option value>---</option>" +
                "<option value=\"AVE\">Ave</option>" +
                "<option value=\"BLVD\">Blvd</option>" +
                "<option value=\"CIR\">Cir</option>" +
                "<option value=\"CT\">Ct</option>" +
                "<option value=\"DR\">Dr</option>" +
                "<option value=\"HWY\">Hwy</option>" +
                "<option value=\"LN\">Ln</option>" +
                "<option value=\"PL\">Pl</option>" +
                "<option value=\"RD\">Rd</option>" +
                "<option value=\"ST\">St</option>" +
                "<option value=\"WY\">Wy</option>");
            builder.CloseElement();

            builder.CloseElement();

            // unit row
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row mb-3");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-md-12");
            builder.AddMarkupContent(19, "<label class=\"form-label\">Unit</label>");
            BuildTextInput(builder, "eg: 10", criteria.Unit, value => ApplicationState.SearchCriteriaInput.Unit = value, () => ApplicationState.SearchCriteriaInput.Unit);
            builder.CloseElement();
            builder.CloseElement();

            // city, state and zip row
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row mb-3");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "col-md-4");
            builder.AddMarkupContent(24, "<label class=\"form-label\">City</label>");
            BuildTextInput(builder, "eg: DENVER", criteria.City, value => ApplicationState.SearchCriteriaInput.City = value, () => ApplicationState.SearchCriteriaInput.City);
            builder.CloseElement();

            // The state field is static markup, disabled and not bound to the model. No state
            // value is sent with the search, and PopulateDataFields sets the state itself.
            builder.AddMarkupContent(25, "<div class=\"col-md-3\"><label class=\"form-label\">State</label><input class=\"form-control\" value=\"Colorado\" disabled></div>");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-md-5");
            builder.AddMarkupContent(28, "<label class=\"form-label\">Zip Code</label>");
            BuildTextInput(builder, "eg: 99999 or 99999-9999", criteria.ZipCode, value => ApplicationState.SearchCriteriaInput.ZipCode = value, () => ApplicationState.SearchCriteriaInput.ZipCode);
            builder.CloseElement();

            builder.CloseElement();

            // buttons
            builder.OpenElement(29, "div");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "reset");
            builder.AddAttribute(32, "class", "btn btn-secondary");
            // The reset type clears the browser form fields. HandleClearSearchClicked replaces the
            // model and the results in ApplicationState, so the next render matches.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(HandleClearSearchClicked)));
            builder.AddContent(34, "Clear");
            builder.CloseElement();

            // The label changes only when a render happens. HandleSearchClicked sets the flag
            // before its first await and re-renders in its finally block.
            if (_isSearching)
            {
                builder.AddMarkupContent(35, "<button type=\"submit\" class=\"btn btn-primary disabled\" style=\"margin-left:6px;\">Searching...</button>");
            }
            else
            {
                builder.AddMarkupContent(36, "<button type=\"submit\" class=\"btn btn-primary\" style=\"margin-left:6px;\">Search</button>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one bound InputText followed by its validation message. Value, ValueChanged and
        /// ValueExpression together are the manual form of two-way binding: the input shows value,
        /// calls valueChanged on each change, and uses valueExpression to identify the field in the
        /// EditContext for validation state.
        /// </summary>
        private void BuildTextInput(RenderTreeBuilder builder, string placeholder, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression, bool autocompleteOff = false)
        {
            builder.OpenComponent<InputText>(0);
            builder.AddAttribute(1, "class", "form-control");
            if (autocompleteOff)
            {
                builder.AddAttribute(2, "autocomplete", "off");
            }
            builder.AddAttribute(3, "placeholder", placeholder);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(6, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "text-danger mt-1");
            // Passing the same expression as For limits this message to errors on that one field,
            // shown in red below the input.
            builder.OpenComponent<ValidationMessage<string>>(9);
            builder.AddAttribute(10, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a bound InputSelect&lt;string&gt; whose option list is raw markup. The options
        /// string is inserted as it is, so it must be well-formed HTML, and its value attributes
        /// decide what is stored in the model.
        /// </summary>
        private void BuildSelect(RenderTreeBuilder builder, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression, string options)
        {
            builder.OpenComponent<InputSelect<string>>(0);
            builder.AddAttribute(1, "class", "form-select");
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(optionBuilder => optionBuilder.AddMarkupContent(6, options)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fetches the authentication state only while ApplicationState has none. Once
        /// AuthenticationStateData is set this does nothing, and the user claims read later by
        /// searches and audits come from that cached value.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (ApplicationState.AuthenticationStateData == null)
            {
                _authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
                ApplicationState.AuthenticationStateData = _authState;
            }
        }

        /// <summary>
        /// Loads data only on the first render, so the loading indicator stays up while the work
        /// runs. It clears any selected premise and pending request, loads configuration if the
        /// hour or state lists are missing, checks the application hours and then fetches pending
        /// requests. Any exception is logged and sends the user to the error page. The finally
        /// block always ends loading and re-renders. After that, the privacy modal is opened if it
        /// has not been accepted.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    await SetNavLinkToActive("homeNavLink");

                    // Any premise or pending request selected earlier is dropped on arriving here,
                    // so neither carries over into the next selection.
                    ApplicationState.SelectedPremise = null;

                    ApplicationState.SelectedPendingRequest = null;

                    // Configuration is loaded only when either list is still null.
                    // IsApplicationAvailable below needs ApplicationHourList.
                    if (ApplicationState.ApplicationHourList == null || ApplicationState.USStateList == null)
                    {
                        await ApplicationStateService.StoreConfigurationValues();
                    }

                    // NavigateTo does not stop this method, so it returns here when the application
                    // is outside its hours: no pending requests and no privacy statement.
                    if (!Utility.IsApplicationAvailable(ApplicationState.ApplicationHourList))
                    {
                        Navigation.NavigateTo("/applicationnotavailable");
                        return;
                    }

                    // The list is stored in ApplicationState; the pending table shows it in the
                    // render triggered from the finally block.
                    ApplicationState.PendingRequests = await GetPendingRequestData();                    
                }
                catch (Exception ex)
                {
                    // After this navigation call, the finally block and the privacy check below
                    // still run.
                    Logger.LogError(ex, ex.Message);
                    Navigation.NavigateTo("/error");
                }
                finally
                {
                    // This runs on every path, including the early return for closed hours and the
                    // error path, so loading always ends after the first render.
                    _isLoading = false;
                    StateHasChanged();
                }

                // CustomerPrivacy false means the statement has not been accepted. The null check
                // skips opening when no modal instance has been captured yet.
                if (!ApplicationState.CustomerPrivacy)
                {                    
                    if (_customerPrivacy != null) 
                    { 
                        _customerPrivacy.Open();
                    }  
                }

            }
        }

        void OnModalClose()
        {
            ApplicationState.CustomerPrivacy = true;
            StateHasChanged();

        }

        /// <summary>
        /// Receives the modal's boolean result, stores it as the acceptance flag and closes the
        /// modal. A false value leaves the flag false, so the modal opens again the next time this
        /// page renders for the first time.
        /// </summary>
        void CustomerPrivacyAfterUserAcceptClicked(bool userAcceptValue)
        {
            ApplicationState.CustomerPrivacy = userAcceptValue;
            _customerPrivacy.Close();
        }

        /// <summary>
        /// Handles a valid form submit, with the search limit from the API deciding the flow.
        /// isSendEmail triggers a report email; isAllowSearch runs the audit and the search;
        /// otherwise isRecordFound chooses between the unknown-user warning, which is also emailed,
        /// and the daily-limit message. Being async void, the form cannot await it, so every
        /// failure is caught here, logged and shown as the configured error modal.
        /// </summary>
        async void HandleSearchClicked()
        {   
            try
            {
                // Set before the first await, so the render that follows the submit event shows
                // the Searching... button while the requests run.
                _isSearching = true;

                AuthenticationState authState = ApplicationState.AuthenticationStateData;

                // Called before any search, so a failing limit request stops the whole submit and
                // ends in the error modal.
                SearchLimit _searchLimitData = await GetSearchLimit();
                // The report email does not depend on isAllowSearch; it can be sent whether the
                // search then runs or is refused.
                if(_searchLimitData.isSendEmail)
                {
                    string subject = "Transfer Service Portal Exceeded Search Limits: " + authState.User.GetTitleCompanyDescription();
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<html>");
                    sb.AppendLine("<head>");
                    sb.AppendLine("</head>");
                    sb.AppendLine("<body>");
                    sb.AppendLine("<div>");
                    sb.AppendLine("<table border='0' cellpadding='7' cellspacing='2' style='width: 70%;background-color:#ADD8E6;'>");
                        sb.AppendLine("<tr>");
                        sb.AppendLine("<td><strong>User Id:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetEmailAddress()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Email Address Domain:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetEmailAddressDomain()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Title Company:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetTitleCompanyName()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Title Company Description:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetTitleCompanyDescription()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Contact Name:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetContactName()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Contact Phone Number:</strong></td>");
                        sb.AppendLine($"<td>{authState.User.GetContactPhoneNumber()}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Current Search Count:</strong></td>");
                        sb.AppendLine($"<td>{_searchLimitData.CurrentSearchCount}</td>");
                        sb.AppendLine("</tr><tr>");
                        sb.AppendLine("<td><strong>Max Search Allow:</strong></td>");
                        sb.AppendLine($"<td>{_searchLimitData.MaxSearchCount}</td>");
                    sb.AppendLine("</tr>");
                    sb.AppendLine("</table>");
                    sb.AppendLine("</div>");

                    sb.AppendLine("<br/>");

                    sb.AppendLine("<div>");
                    sb.AppendLine("<table border='0' cellpadding='7' cellspacing='2' style='width: 70%;'>");
                    sb.AppendLine("<thead>");
                    sb.AppendLine("<tr style='background-color:#CCCCCC;valign:middle;align:center;'>");
                        sb.AppendLine("<th>First Hour</th>" +
                                    "<th>First Hour Max Search Allow</th>" +
                                    "<th>Second Hour</th>" +
                                    "<th>Second Max Search Allow</th>" +
                                    "<th>Third Hour</th>" +
                                    "<th>Third Max Search Allow</th>");
                    sb.AppendLine("</tr>");
                    sb.AppendLine("</thead>");
                    sb.AppendLine("<tbody>");
                    sb.AppendLine("<tr style='background-color:#F0F3C8;'>");

                        // Each alert hour is printed with :00 appended, so an Alert2Hour of 14
                        // shows as 14:00, next to the search count allowed at that hour.
                        sb.AppendLine($"<td align='center'>{_searchLimitData.Alert1Hour}:00</td>" +
                                    $"<td align='center'>{_searchLimitData.Alert1Count}</td>" +
                                    $"<td align='center'>{_searchLimitData.Alert2Hour}:00</td>" +
                                    $"<td align='center'>{_searchLimitData.Alert2Count}</td>" +
                                    $"<td align='center'>{_searchLimitData.Alert3Hour}:00</td>" +
                                    $"<td align='center'>{_searchLimitData.Alert3Count}</td>");
                    sb.AppendLine("</tr>");
                    sb.AppendLine("</tbody>");
                    sb.AppendLine("</table>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");

                    // The assembled HTML goes into Body with IsImportant set, and SendEmail does
                    // the sending. An exception from it reaches the catch below and skips the
                    // search.
                    var mandrilSendEmailRequest = new MandrilSendEmailRequest()
                    {
                        AdminEmailData = new AdminEmailData()
                        {
                            Subject = subject,
                            Body = sb.ToString(),
                            IsImportant=true
                        }
                    };

                    await SendEmail(mandrilSendEmailRequest);
                }

                if (_searchLimitData.isAllowSearch)
                {
                    // The audit is written before the search, so a search whose request then fails
                    // is still recorded.
                    await LogAuditRecord();
                    await GetSearchData();
                }
                else
                {
                    // isRecordFound false means the API found no limit entry for this user. The
                    // message, which names the user's contact name, is logged, emailed and shown
                    // in a warning modal.
                    if (!_searchLimitData.isRecordFound)
                    {
                        string msg = $"Unknown '{authState.User.GetContactName()}' user searches quota(Possible causes: '{authState.User.GetContactName()}' maybe not configured properly in the application).";
                        Logger.LogWarning(msg);

                        var mandrilSendEmailRequest = new MandrilSendEmailRequest()
                        {
                            AdminEmailData = new AdminEmailData()
                            {
                                Subject = "Unknown User Searches Quota: " + authState.User.GetEmailAddress() + "-" + authState.User.GetTitleCompanyName(),
                                Body = "<div><p>" + msg + "</p></div>",
                                IsImportant = true
                            }
                        };
                        await SendEmail(mandrilSendEmailRequest);


                        ModalOption option = new ModalOption()
                        {
                            Title = "Unknown User",
                            Message = msg,
                            Type = ModalType.Warning,
                            Size = ModalSize.Regular
                        };

                        await this.ModalService.ShowAsync(option);
                    }
                    else
                    {
                        string msg = "You have reached your daily search limit. For questions contact Example Utility at 555.555.0100.";
                        Logger.LogWarning(msg);

                        ModalOption option = new ModalOption()
                        {
                            Title = "Exeeded Search Allow",
                            Message = msg,
                            Type = ModalType.Warning,
                            Size = ModalSize.Regular
                        };

                        await this.ModalService.ShowAsync(option);
                    }                                
                }
                                                   
                
            }
            catch (Exception ex)
            {
                // The modal shows the configured message from ErrorConfiguration rather than the
                // exception, so the API error text appears only in the log.
                Logger.LogError(ex, ex.Message);

                ModalOption option = new ModalOption()
                {
                    Title = "Error",
                    Message = this.ApplicationState.ErrorConfiguration.Message.Two,
                    Type = ModalType.Danger,
                    Size = ModalSize.Regular
                };

                await this.ModalService.ShowAsync(option);
            }
            finally
            {
                // Always resets the button, including after a refused search or an error.
                _isSearching = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Replaces both the criteria and the results with new empty objects. Because the
        /// EditForm's Model becomes a different instance, the form builds a new edit context and
        /// the old validation messages disappear.
        /// </summary>
        void HandleClearSearchClicked()
        {
            this.ApplicationState.SearchCriteriaInput = new SearchCriteria();
            this.ApplicationState.SearchPremiseResults = new List<SearchPremiseResult>();
        }

        /// <summary>
        /// Declared async void for use from the row onclick, so exceptions from the account lookup
        /// are caught here and shown in the error modal. Navigation happens only after
        /// PopulateDataFields has filled _propertyAddress.
        /// </summary>
        async void HandleSelectSearchResult(SearchPremiseResult searchPremiseResult)
        {
            try
            {
                this.ApplicationState.SelectedPremise = await PopulateDataFields(searchPremiseResult);

                this.ApplicationState.SelectedPropertyAddress = _propertyAddress;
                Navigation.NavigateTo($"/currentserviceinformation");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                // On failure the assignment to SelectedPremise never happens and there is no
                // navigation; the user stays on this page with the configured error modal.
                await this.ModalService.ShowAsync(new ModalOption() { Title = "Error", Message = this.ApplicationState.ErrorConfiguration.Message.Two, Type = ModalType.Danger, Size = ModalSize.Regular });
            }
        }

        /// <summary>
        /// Stores the chosen request, then picks a destination by pendingFlag. N goes to the
        /// not-processed page. Y goes to the pending transfer page when the effective date is after
        /// dwdBusinessDatePlusOne, and to the no-update page when it is on or before it. The two Y
        /// tests are complementary, so at most one navigation happens. Any other flag keeps the
        /// user here with the request selected. DateTime.Parse reads effectiveDate using the
        /// current culture.
        /// </summary>
        void HandleSelectPendingRequest(PendingRequest pendingRequest)
        {
            this.ApplicationState.SelectedPendingRequest = pendingRequest;

            if(pendingRequest.pendingFlag.CompareTo("N") == 0)
            {                
                Navigation.NavigateTo($"/pendingtransfernotprocess");
            }

            //pending update
            if (pendingRequest.pendingFlag.CompareTo("Y") == 0 && DateTime.Parse(pendingRequest.effectiveDate) > pendingRequest.dwdBusinessDatePlusOne)
            {
                Navigation.NavigateTo($"/pendingtransfer");
            }

            //pending transfer not update
            if (pendingRequest.pendingFlag.CompareTo("Y") == 0 && DateTime.Parse(pendingRequest.effectiveDate) <= pendingRequest.dwdBusinessDatePlusOne)
            {
                Navigation.NavigateTo($"/pendingtransfernoupdate");
            }
        }

        /// <summary>
        /// Asks the web API for the current user's search limit, identified by the sessionId
        /// header. Like the other request methods here, a non-success status throws an Exception
        /// whose message is the response body, and callers rely on their own catch blocks to log
        /// it. A successful response is deserialized from JSON.
        /// </summary>
        protected async Task<SearchLimit> GetSearchLimit()
        {
            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"tosquery/limit/fhd");
            httpRequestMessage.Headers.Add("sessionId", this.ApplicationState.SessionId);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();

                throw new Exception(errorMessage);
            }

            return await httpResponseMessage.Content.ReadFromJsonAsync<SearchLimit>();
        }

    
        /// <summary>
        /// Fetches the list shown in the pending requests table, with the same session header and
        /// error handling as GetSearchLimit.
        /// </summary>
        protected async Task<List<PendingRequest>> GetPendingRequestData()
        {            
            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"tosquery/pending/fhd");
            httpRequestMessage.Headers.Add("sessionId", this.ApplicationState.SessionId);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();

                throw new Exception(errorMessage);
            }

            return await httpResponseMessage.Content.ReadFromJsonAsync<List<PendingRequest>>();
        }

        /// <summary>
        /// Sends each search criterion as its own request header rather than in the URL. The
        /// returned SearchPremiseResults replace the previous results in ApplicationState, and the
        /// results table reads them on the next render.
        /// </summary>
        protected async Task GetSearchData()
        {
            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"tosquery/premaddrfhd");
            httpRequestMessage.Headers.Add("houseNumber", this.ApplicationState.SearchCriteriaInput.StreetNumber);
            httpRequestMessage.Headers.Add("streetPrefix", this.ApplicationState.SearchCriteriaInput.StreetPrefix);
            httpRequestMessage.Headers.Add("streetName", this.ApplicationState.SearchCriteriaInput.StreetName);
            httpRequestMessage.Headers.Add("streetType", this.ApplicationState.SearchCriteriaInput.StreetType);
            httpRequestMessage.Headers.Add("unit", this.ApplicationState.SearchCriteriaInput.Unit);
            httpRequestMessage.Headers.Add("city", this.ApplicationState.SearchCriteriaInput.City);
            httpRequestMessage.Headers.Add("postal", this.ApplicationState.SearchCriteriaInput.ZipCode);
            httpRequestMessage.Headers.Add("sessionId", this.ApplicationState.SessionId);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();

                throw new Exception(errorMessage);
            }

            var premiseAddress = await httpResponseMessage.Content.ReadFromJsonAsync<PremiseAddress>();

            this.ApplicationState.SearchPremiseResults = premiseAddress.SearchPremiseResults;
        }

        /// <summary>
        /// Builds a SEARCH audit entry that carries the current criteria and a comment naming the
        /// user's email and title company description, then passes it to AddAudit.
        /// </summary>
        protected async Task LogAuditRecord()
        {
            string userName = ApplicationState.AuthenticationStateData.User.GetEmailAddress();
            // emailAddress is the null-safe form of userName; the comment and EmailAddress below
            // use userName itself.
            string emailAddress = userName == null ? "": userName;
            string titleCompany = ApplicationState.AuthenticationStateData.User.GetTitleCompanyDescription();


            string comment = $"User: {userName} from: '{titleCompany}' performed search on the premise";
            SearchCriteria searchCriteria = ApplicationState.SearchCriteriaInput;
            // This sets Comments on the criteria object held in ApplicationState, because no new
            // SearchCriteria is created here.
            searchCriteria.Comments = comment;

            var audit = new Audit
            {
                SearchCriteria = searchCriteria,
                Action = "SEARCH",
                SessionId = this.ApplicationState.SessionId,
                TitleCompany = emailAddress,
                UserId = string.Empty,
                EmailAddress = userName,
                Comment = comment
            };

            await AddAudit(audit);
        }

        /// <summary>
        /// Loads account detail for the selected row and prepares it for display. Amounts become
        /// currency strings, the account id and current name are filled in, and _propertyAddress is
        /// rebuilt from the matching search result row or, when no row matches, from the account's
        /// pending fields. The full address line is built last, from _propertyAddress.
        /// </summary>
        protected async Task<AccountDetail> PopulateDataFields(SearchPremiseResult searchPremiseResult)
        {
            AccountDetail accountDetail = await GetAccountData(searchPremiseResult);

            
            // Each non-empty amount is parsed as a decimal and formatted with the current
            // culture's C format, so 1234.5 becomes $1,234.50 under en-US. Null or empty amounts
            // pass through unchanged.
            accountDetail.currentAmount = !String.IsNullOrEmpty(accountDetail.currentAmount) ? decimal.Parse(accountDetail.currentAmount).ToString("C") : accountDetail.currentAmount;
            accountDetail.lastBillAmount = !String.IsNullOrEmpty(accountDetail.lastBillAmount) ? decimal.Parse(accountDetail.lastBillAmount).ToString("C") : accountDetail.lastBillAmount;
            accountDetail.highestAmount = !String.IsNullOrEmpty(accountDetail.highestAmount) ? decimal.Parse(accountDetail.highestAmount).ToString("C") : accountDetail.highestAmount;

            var _acctId = searchPremiseResult.accountId;
            var _premId = searchPremiseResult.premiseId;

            // Looks the row up again in the current results by both account id and premise id, and
            // uses the first row that matches both.
            var searchAddressResult = ApplicationState.SearchPremiseResults.FirstOrDefault(i => i.accountId.CompareTo(_acctId) == 0 && i.premiseId.CompareTo(_premId) == 0);
            accountDetail.accountId = _acctId;

            if (searchAddressResult != null)
            {
                accountDetail.currentName = searchAddressResult.primaryName;

                // For house 123, prefix N, name MAIN, type ST and building 2, the result is 123 N
                // MAIN ST Bldg 2. An empty prefix gives 123 MAIN ST Bldg 2, and empty type or
                // building parts are left out.
                string _addressLine1 = !String.IsNullOrEmpty(searchAddressResult.streetPrefix) ? searchAddressResult.houseNumber + " " + searchAddressResult.streetPrefix + " " + searchAddressResult.streetName : searchAddressResult.houseNumber + " " + searchAddressResult.streetName;
                _addressLine1 = !String.IsNullOrEmpty(searchAddressResult.streetType) ? _addressLine1 + " " + searchAddressResult.streetType : _addressLine1;
                _addressLine1 = !String.IsNullOrEmpty(searchAddressResult.building) ? _addressLine1 + " Bldg " + searchAddressResult.building : _addressLine1;

                _propertyAddress.addressLine1 = _addressLine1;
                _propertyAddress.city = searchAddressResult.city;
                // The state is fixed to CO in this branch, whereas the other branch copies
                // pendingPersonState from the account.
                _propertyAddress.state = "CO";
                _propertyAddress.postal = searchAddressResult.postal;
                _propertyAddress.unit = searchAddressResult.unit; 
            }
            else
            {
                // With no matching row, the address comes from the account's pending premise and
                // person fields.
                _propertyAddress.addressLine1 = accountDetail.pendingPremiseMail;
                _propertyAddress.city = accountDetail.pendingPersonCity;
                _propertyAddress.state = accountDetail.pendingPersonState;
                // A 9-character postal code is split into ZIP+4 form, e.g. "802021234" becomes
                // "80202-1234". Other lengths are kept as they are. Both the length test and the
                // split work on the trimmed value.
                _propertyAddress.postal = !String.IsNullOrEmpty(accountDetail.pendingPremisePostal) ? accountDetail.pendingPremisePostal.Trim().Length == 9 ? accountDetail.pendingPremisePostal.Trim().Substring(0,5) + "-" + accountDetail.pendingPremisePostal.Trim().Substring(5, 4) : accountDetail.pendingPremisePostal : accountDetail.pendingPremisePostal;

                _propertyAddress.unit = !String.IsNullOrEmpty(accountDetail.numberUnits) ? accountDetail.numberUnits : string.Empty;
            }
            // This overrides the unit set in either branch above: numberUnits from the account
            // wins, otherwise the search row's unit is used. In the else branch
            // searchAddressResult is null, so the unit set there stays.
            _propertyAddress.unit = !String.IsNullOrEmpty(accountDetail.numberUnits) ? accountDetail.numberUnits : searchAddressResult?.unit ?? _propertyAddress.unit;
            // The state written here is always CO, whatever _propertyAddress.state holds, giving
            // for example 123 N MAIN ST DENVER, CO 80202.
            accountDetail.PremiseFullAddress = $"{_propertyAddress.addressLine1} {_propertyAddress.city}, CO {_propertyAddress.postal}";

            return accountDetail;
        }

        /// <summary>
        /// Requests account detail using premise id and account id headers plus the session id.
        /// Errors throw in the same way as in the other request methods.
        /// </summary>
        protected async Task<AccountDetail> GetAccountData(SearchPremiseResult searchPremiseResult)
        {
            var _acctId = searchPremiseResult.accountId;
            var _premId = searchPremiseResult.premiseId;

            var httpClient = HttpClientFactory.CreateClient("TOSWebApi");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"tosquery/account3");
            httpRequestMessage.Headers.Add("premId", _premId);
            httpRequestMessage.Headers.Add("acctId", _acctId);
            httpRequestMessage.Headers.Add("sessionId", this.ApplicationState.SessionId);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();

                throw new Exception(errorMessage);
            }

            return await httpResponseMessage.Content.ReadFromJsonAsync<AccountDetail>();
        }
    }
}
