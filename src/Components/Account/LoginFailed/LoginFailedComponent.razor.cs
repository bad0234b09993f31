/*
 * Decides where a failed login goes. If the current URI contains the AADB2C90118 code, it builds
 * an authorization request for the configured password-reset policy and navigates to it. Otherwise
 * it sends the user back to the login route. Any exception is logged and redirects to /error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Web;
using BELMEZA.TOS.Shared.Extensions;

namespace BELMEZA.TOS.Web.RCL.Components.Account.LoginFailed;

public class LoginFailedComponent : ComponentBase
{
    [Inject]
    private ILogger<LoginFailedComponent> _logger { get; set; } = default!;
    [Inject]
    private IConfiguration _configuration { get; set; } = default!;
    [Inject]
    private NavigationManager _navigation { get; set; } = default!;

    protected override void OnInitialized()
    {
        try
        {
            if (_navigation.Uri.Contains("AADB2C90118", StringComparison.OrdinalIgnoreCase))
            {
                var authEndpoint = _configuration.GetRequiredValue("AzureAdB2C:AuthorizationEndpoint");
                var clientId = _configuration.GetRequiredValue("AzureAdB2C:ClientId");
                // The reset flow returns to passwordreset-callback under the app's base URI, and
                // this address is URL-encoded before it goes into the query string.
                var redirectUri = _navigation.BaseUri + "passwordreset-callback";
                var passwordResetPolicyName = _configuration.GetRequiredValue("AzureAdB2C:PasswordResetPolicyName");
                // The fixed state 12345 is the literal UserFlowSharedCallbackComponent compares
                // against, so the two must change together; the nonce is a fresh GUID on each
                // request.
                _navigation.NavigateTo(authEndpoint +
                                       $"?client_id={clientId}" +
                                       $"&redirect_uri={HttpUtility.UrlEncode(redirectUri)}" +
                                       $"&response_mode=query&response_type=id_token&scope=openid" +
                                       $"&nonce={Guid.NewGuid()}" +
                                       $"&state=12345" +
                                       $"&p={passwordResetPolicyName}");
            }
            else
            {
                _navigation.NavigateTo("authentication/login");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            _navigation.NavigateTo("/error");
        }
    }
}
