// Stand-in for Azure AD B2C sign-in (the MSAL RemoteAuthenticationService), which cannot be had here.
// It signs in the user configured in AzureAdB2C:StandIn with no password and calls no Azure address.
using System.Security.Claims;
using BELMEZA.TOS.Web.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace SignIn;

/// <summary>
/// One class for the three roles of the real sign-in service: the AuthenticationStateProvider, the
/// IRemoteAuthenticationService used by RemoteAuthenticatorView (authentication/login, authentication/logout)
/// and the IAccessTokenProvider used by AuthorizationMessageHandler. The signed-in state is kept in the
/// browser's sessionStorage, because the login redirects and the user-flow callbacks reload the page.
/// </summary>
public class StandInAuthenticationService :
    AuthenticationStateProvider,
    IRemoteAuthenticationService<RemoteAuthenticationState>,
    IAccessTokenProvider
{
    /// <summary>The sessionStorage key that holds the signed-in user's e-mail address.</summary>
    public const string SessionStorageKey = "BELMEZA.TOS.StandInSignIn.User";

    /// <summary>The identity's authentication type.</summary>
    public const string AuthenticationType = "StandInB2C";

    private static readonly AuthenticationState Anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));

    private readonly IJSRuntime _jsRuntime;
    private readonly NavigationManager _navigation;
    private readonly StandInSignInOptions _options;

    // null until read from sessionStorage once.
    private bool? _signedIn;

    public StandInAuthenticationService(IJSRuntime jsRuntime, NavigationManager navigation, IOptions<StandInSignInOptions> options)
    {
        _jsRuntime = jsRuntime;
        _navigation = navigation;
        _options = options.Value;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        => await IsSignedInAsync() ? new AuthenticationState(CreateUser()) : Anonymous;

    /// <summary>authentication/login: signs the configured user in at once.</summary>
    public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
    {
        await _jsRuntime.InvokeVoidAsync("sessionStorage.setItem", SessionStorageKey, _options.Email);
        _signedIn = true;
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        return Succeeded(context);
    }

    /// <summary>authentication/login-callback: nothing to complete.</summary>
    public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        => Task.FromResult(Succeeded(context));

    /// <summary>authentication/logout (after RemoteAuthenticatorView checked the sign-out state): signs out.</summary>
    public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
    {
        await _jsRuntime.InvokeVoidAsync("sessionStorage.removeItem", SessionStorageKey);
        _signedIn = false;
        NotifyAuthenticationStateChanged(Task.FromResult(Anonymous));
        return Succeeded(context);
    }

    /// <summary>authentication/logout-callback: nothing to complete.</summary>
    public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        => Task.FromResult(Succeeded(context));

    public ValueTask<AccessTokenResult> RequestAccessToken()
        => RequestAccessToken(new AccessTokenRequestOptions());

    /// <summary>
    /// The token's value is the signed-in user's e-mail address (the web API stand-in reads
    /// "Authorization: Bearer &lt;e-mail&gt;"). Signed out: RequiresRedirect to authentication/login.
    /// </summary>
    public async ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options)
    {
        if (await IsSignedInAsync())
        {
            var token = new AccessToken
            {
                Value = _options.Email,
                Expires = DateTimeOffset.Now.AddHours(1),
                GrantedScopes = options?.Scopes?.ToArray() ?? Array.Empty<string>(),
            };
            return new AccessTokenResult(AccessTokenResultStatus.Success, token, null, null);
        }

        string returnUrl = options?.ReturnUrl ?? _navigation.Uri;
        return new AccessTokenResult(
            AccessTokenResultStatus.RequiresRedirect,
            null!,
            "authentication/login",
            new InteractiveRequestOptions
            {
                Interaction = InteractionType.GetToken,
                ReturnUrl = returnUrl,
                Scopes = options?.Scopes?.ToArray() ?? Array.Empty<string>(),
            });
    }

    private static RemoteAuthenticationResult<RemoteAuthenticationState> Succeeded(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        => new() { Status = RemoteAuthenticationStatus.Success, State = context.State };

    private async ValueTask<bool> IsSignedInAsync()
    {
        if (_signedIn is null)
        {
            string? stored = await _jsRuntime.InvokeAsync<string?>("sessionStorage.getItem", SessionStorageKey);
            _signedIn = !string.IsNullOrEmpty(stored) && string.Equals(stored, _options.Email, StringComparison.OrdinalIgnoreCase);
        }
        return _signedIn.Value;
    }

    private ClaimsPrincipal CreateUser()
    {
        // Identity.Name comes from ClaimTypes.Name (the Name setting), so the "name" claim can carry the
        // contact name as B2C's does.
        var claims = new List<Claim>
        {
            new(ClaimTypes.Name, _options.Name),
            new(Extensions.EmailClaimType, _options.Email),
            new(Extensions.ContactNameClaimType, _options.ContactName),
            new(Extensions.TitleCompanyNameClaimType, _options.TitleCompanyName),
            new(Extensions.TitleCompanyDescriptionClaimType, _options.TitleCompanyDescription),
            new(Extensions.ContactPhoneNumberClaimType, _options.ContactPhoneNumber),
        };
        return new ClaimsPrincipal(new ClaimsIdentity(claims, AuthenticationType, ClaimTypes.Name, ClaimTypes.Role));
    }
}
