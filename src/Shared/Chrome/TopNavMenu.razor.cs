/*
 * Drives the account actions in the top navigation bar. On first render it reads the Azure AD B2C
 * authorization endpoint and client id, and starts a timer that later reveals the account menus.
 * Profile editing and password reset both build a B2C user-flow URL through NavigateToB2CUserFlow,
 * and sign-out goes through the sign-out state manager. Every handler logs any exception and
 * navigates to /error, and Dispose detaches and disposes the timer.
 */
using BELMEZA.TOS.Shared.Extensions;
using BELMEZA.TOS.Web.Shared.Services.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Web;

namespace BELMEZA.TOS.Web.RCL.Shared.Chrome
{
    public partial class TopNavMenu : ComponentBase, IDisposable
    {
        [Inject]
        IConfiguration _configuration { get; set; }

        [Inject]
        SignOutSessionStateManager _signOutManager { get; set; }

        [Inject]
        NavigationManager _navigation { get; set; }

        [Inject]
        ILogger<TopNavMenu> _logger { get; set; }

        [Inject]
        IJSRuntime _jsRuntime { get; set; }

        private bool _showAccountMenus = false;
        private TimerService _timerService = null;

        private string _authorizationEndpoint;
        private string _clientId;

        protected override void OnAfterRender(bool firstRender)
        {
            try
            {
                // Configuration is read only once, here. NavigateToB2CUserFlow relies on
                // _authorizationEndpoint and _clientId having been set at this point.
                if (firstRender)
                {
                    _authorizationEndpoint = _configuration.GetRequiredValue("AzureAdB2C:AuthorizationEndpoint");
                    _clientId = _configuration.GetRequiredValue("AzureAdB2C:ClientId");

                    SetTimer();
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // Passing false keeps this a client-side navigation instead of a full page reload.
                _navigation.NavigateTo("/error", false);
            }
        }

        private async Task ToggleFullScreen()
        {
            try
            {
                await _jsRuntime.InvokeVoidAsync("tos.toggleFullScreen");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _navigation.NavigateTo("/error", false);
            }
        }

        private void EditProfile(MouseEventArgs args)
        {
            try
            {
                // Only the redirect target differs between flows (profileediting-callback here,
                // passwordreset-callback for reset). The URL building itself is shared.
                string redirectUri = $"{_navigation.BaseUri}profileediting-callback";
                string policyName = _configuration.GetRequiredValue("AzureAdB2C:ProfileEditingPolicyName");

                NavigateToB2CUserFlow(redirectUri, policyName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _navigation.NavigateTo("/error", false);
            }
        }

        private void ResetPassword(MouseEventArgs args)
        {
            try
            {
                string redirectUri = $"{_navigation.BaseUri}passwordreset-callback";
                string policyName = _configuration.GetRequiredValue("AzureAdB2C:PasswordResetPolicyName");

                NavigateToB2CUserFlow(redirectUri, policyName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _navigation.NavigateTo("/error", false);
            }
        }

        private async Task SignOut(MouseEventArgs args)
        {
            try
            {
                // Recording the sign-out state first is what lets the authentication/logout page
                // accept the logout. Navigating there without it is treated as a sign-out that was
                // never requested.
                await _signOutManager.SetSignOutState();
                _navigation.NavigateTo("authentication/logout", false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _navigation.NavigateTo("/error", false);
            }
        }

        private void NavigateToB2CUserFlow(string redirectUri, string policyName)
        {
            // Only the redirect URI is URL-encoded. A new GUID nonce is made on each navigation,
            // and p selects the B2C policy, for example the password reset policy name when called
            // from ResetPassword.
            _navigation.NavigateTo(
                $"{_authorizationEndpoint}?client_id={_clientId}&redirect_uri={HttpUtility.UrlEncode(redirectUri)}&response_mode=query&response_type=id_token&scope=openid&" +
                $"nonce={Guid.NewGuid()}&state=12345&p={policyName}"
            );
        }

        private void SetTimer()
        {
            _timerService = new TimerService();
            _timerService.SetTimer(5000);
            // The handler is attached after the timer starts, and it fires only once because it
            // detaches itself.
            _timerService.OnElapsed += TimerElapsedHandler;
        }

        /// <summary>
        /// Handles TimerService.OnElapsed
        /// </summary>
        private void TimerElapsedHandler()
        {
            // Unsubscribing first makes the reveal happen only once. StateHasChanged is needed
            // because a timer event is not a Blazor UI event, so the component would not re-render
            // on its own.
            _timerService.OnElapsed -= TimerElapsedHandler;
            _showAccountMenus = true;

            StateHasChanged();
        }

        /// <summary>
        /// Handles disposing TimerService.
        /// </summary>
        public void Dispose()
        {
            if (_timerService != null)
            {
                // Setting the field to null makes a second Dispose call do nothing.
                _timerService.OnElapsed -= TimerElapsedHandler;
                _timerService.Dispose();
                _timerService = null;
            }
        }

    }
}
