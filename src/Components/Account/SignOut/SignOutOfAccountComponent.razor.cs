/*
 * Signs the user out once, after the first render, by recording sign-out state and then navigating
 * to authentication/logout; exceptions are logged and send the user to /error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Logging;

namespace BELMEZA.TOS.Web.RCL.Components.Account.SignOut;

public partial class SignOutOfAccountComponent : ComponentBase
{
    [Inject]
    private NavigationManager _navigation { get; set; } = default!;

    [Inject]
    private SignOutSessionStateManager _signOutManager { get; set; } = default!;
    [Inject]
    private ILogger<SignOutOfAccountComponent> _logger { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                _logger.LogInformation("Navigating to the signed out display page...");
                // This is awaited before navigating, so the sign-out state is stored by the time
                // the logout route runs.
                await _signOutManager.SetSignOutState();
                _navigation.NavigateTo("authentication/logout");
            }
        }
        catch(Exception e)
        {
            _logger.LogError(e, e.Message);
            _navigation.NavigateTo("/error");
        }
    }
}
