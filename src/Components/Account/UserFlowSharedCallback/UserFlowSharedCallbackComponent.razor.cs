/*
 * Handles the return from an identity-provider user flow by reading query parameters from the
 * current URI. It acts only when state equals 12345, the value LoginFailedComponent sends, and any
 * other state leaves the page without navigating. An error other than access_denied is turned into
 * an exception that the catch logs before sending the user to /error. Otherwise a profile-editing
 * callback signs the user out and any other callback goes to the home page.
 */
using BELMEZA.TOS.Web.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Logging;

namespace BELMEZA.TOS.Web.RCL.Components.Account.UserFlowSharedCallback;

public class UserFlowSharedCallbackComponent : ComponentBase
{
    [Inject]
    private NavigationManager _navigation { get; set; } = default!;
    [Inject]
    private SignOutSessionStateManager _signOutManager { get; set; } = default!;
    [Inject]
    private ILogger<UserFlowSharedCallbackComponent> _logger { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The boolean result is discarded, and only the value read is compared.
            _navigation.TryGetQueryString<string>("state", out var stateValue);
            if (stateValue == "12345")
            {
                _navigation.TryGetQueryString<string>("error", out var error);
                // access_denied is matched after lowercasing, so ACCESS_DENIED also counts as no
                // error.
                if (!string.IsNullOrEmpty(error) && error.ToLower() != "access_denied")
                {
                    _navigation.TryGetQueryString<string>("error_description", out var desc);
                    throw new Exception($"Error: {error} | Description: {desc}");
                }
                else
                {
                    // The test matches anywhere in the URI, ignoring case.
                    if (_navigation.Uri.Contains("profileediting-callback", StringComparison.OrdinalIgnoreCase))
                    {
                        await _signOutManager.SetSignOutState();
                        _navigation.NavigateTo("authentication/logout");
                    }
                    else
                    {
                        _navigation.NavigateTo("/");
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            _navigation.NavigateTo("/error");
        }
    }
}
