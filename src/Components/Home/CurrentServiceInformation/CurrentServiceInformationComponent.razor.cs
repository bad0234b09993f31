/*
 * Renders the current-service page for the premise held in the shared application state, and sends
 * the user back home or on to the transfer process. The render tree shows a title box, and then a
 * loading card until a premise is selected. Once one is, it shows an account-information panel and
 * the navigation buttons. A premise with no services gets a warning block and no continue button.
 * After the first render, the home menu link is marked active, and a premise without services also
 * gets an error modal that repeats the warning.
 */
using BlazorBootstrap;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.RCL.Shared.Chrome;
using BELMEZA.TOS.Shared.Settings;
using BELMEZA.TOS.Web.RCL.Components._Base;
using BELMEZA.TOS.Web.RCL.Components.Home.Shared;
using BELMEZA.TOS.Web.RCL.Components.Shared.Redirections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using static BELMEZA.TOS.Shared.Settings.Constants;

namespace BELMEZA.TOS.Web.RCL.Components.Home.CurrentServiceInformation
{
    public class CurrentServiceInformationComponent : PageComponentBase
    {        
        private PropertyAddress _propertyAddress = new();

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// Each branch keeps its own numbers, so a premise arriving later only adds frames after
        /// the title box.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitleBox>(0);
            builder.AddAttribute(1, "TitleHeading", "Current Service Information");
            builder.CloseComponent();

            // With no premise selected, the early return leaves only the title box and a loading
            // card.
            if (ApplicationState!.SelectedPremise == null)
            {
                builder.OpenComponent<LoadingIndicatorCard>(2);
                builder.CloseComponent();
                return;
            }

            // The warning block is shown as well as the account panel below, not in place of it.
            // Only the continue button checks Services a second time.
            if (!ApplicationState.SelectedPremise.Services.Any())
            {
                builder.AddMarkupContent(3,
                    "<div class=\"row\"><div class=\"col\"><div class=\"card\"><div class=\"card-body\"><h4 class=\"header-title\">Account Message</h4>\r\n"
                    + "<p class=\"text-muted font-14 mb-3\"></p>\r\n"
                    + "<div class=\"alert alert-danger\" role=\"alert\">\r\n"
                    + "This premise is NOT eligible for request transfer of service. Please call Northfield Utilities Customer Care at 555.555.0199 during business hours for details.\r\n"
                    + "</div></div></div></div></div>");
            }

            // The premise and property address are read from application state on each render. A
            // change there shows once this component renders again.
            builder.OpenComponent<AccountInformation>(4);
            builder.AddAttribute(5, "Premise", ApplicationState.SelectedPremise);
            builder.AddAttribute(6, "PropertyAddress", ApplicationState.SelectedPropertyAddress);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mb-3");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "btn btn-secondary");
            // Back goes to the root route. Passing false for forceLoad keeps navigation inside the
            // client-side router.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackClicked));
            builder.AddContent(13, "Back");
            builder.CloseElement();

            if (ApplicationState.SelectedPremise.Services.Any())
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "btn btn-primary");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleContinueServiceTransferClicked));
                builder.AddAttribute(18, "style", "margin-left:6px;");
                builder.AddContent(19, "Continue Service Transfer");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
      
        /// <summary>
        /// The menu update and the eligibility modal run only once, on the first render, not on
        /// later re-renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // A failure here is logged and the user is sent to the error page.
                    await SetNavLinkToActive(nameof(NavLinkMenuItems.homeNavLink));
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, ex.Message);

                    // Navigates away on failure, but the finally block still runs afterwards.
                    Navigation.NavigateTo("/error", false, false);
                }
                finally
                {
                    // With no premise selected yet (the page visited directly) no modal is shown,
                    // and the loading card stays.
                    if (ApplicationState!.SelectedPremise?.Services.Any() == false)
                    {
                        var option = new ModalOption()
                        {
                            Title = "Error",
                            Message = "This premise is NOT eligible for request transfer of service. Please call Northfield Utilities Customer Care at 555.555.0199 during business hours for details.",
                            Type = ModalType.Danger,
                            Size = ModalSize.Regular,
                            IsVerticallyCentered = true
                        };

                        await ModalService!.ShowAsync(option);
                    }
                }
            }
        }

       

        private void HandleBackClicked()
        {
            Navigation.NavigateTo("/", false, false);
        }

     
        /// <summary>
        /// This handler is wired only to the continue button, which renders only when the premise
        /// has services. It is therefore reachable only for a premise with at least one service.
        /// </summary>
        private void HandleContinueServiceTransferClicked()
        {
            Navigation.NavigateTo($"/processtransfer", false, false);
        }

    }
}
