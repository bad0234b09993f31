using BELMEZA.TOS.Web.RCL.Security.Authorization;
using BELMEZA.TOS.Web.RCL.Services;
using BELMEZA.TOS.Web.RCL.Services.Interfaces;
using BELMEZA.TOS.Web.Shared.State;
using BlazorBootstrap;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SignIn;

namespace BELMEZA.TOS.Web;

/// <summary>
/// The services the portal's library (BELMEZA.TOS.Web.RCL) injects. Program.cs and the tests call
/// <see cref="AddTransferOfServicePortal"/>.
/// </summary>
public static class TransferOfServicePortal
{
    /// <summary>The authorization policy of the portal pages: signed in and a permitted e-mail domain.</summary>
    public const string IsPermittedDomainPolicyName = "IsPermittedDomain";

    /// <summary>The named HttpClient of the portal's web API.</summary>
    public const string TOSWebApiClientName = "TOSWebApi";

    /// <summary>Setting: the web API's base address (ends with '/').</summary>
    public const string TOSWebApiBaseAddressKey = "TOSWebApi:BaseAddress";

    /// <summary>Settings section of Azure AD B2C (MSAL).</summary>
    public const string AzureAdB2CSectionName = "AzureAdB2C";

    /// <summary>Settings section of the sign-in stand-in; when present it serves instead of Azure AD B2C.</summary>
    public const string SignInStandInSectionName = "AzureAdB2C:StandIn";

    /// <summary>
    /// Registers the named HttpClient "TOSWebApi" (with the signed-in user's access token), sign-in (Azure AD
    /// B2C through MSAL, or the stand-in when <c>AzureAdB2C:StandIn</c> exists), authorization with the
    /// "IsPermittedDomain" policy, the per-session application state and Blazor.Bootstrap's services.
    /// </summary>
    public static IServiceCollection AddTransferOfServicePortal(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // Web API: every call carries the signed-in user's access token.
        services.TryAddTransient<TOSWebApiAuthorizationMessageHandler>();
        services.AddHttpClient(TOSWebApiClientName, client => client.BaseAddress = GetTOSWebApiBaseAddress(configuration))
                .AddHttpMessageHandler<TOSWebApiAuthorizationMessageHandler>();

        // Sign-in. The stand-in goes first: AddRemoteAuthentication only TryAdds the AuthenticationStateProvider
        // and resolves IRemoteAuthenticationService<RemoteAuthenticationState> and IAccessTokenProvider from it.
        IConfigurationSection standIn = configuration.GetSection(SignInStandInSectionName);
        if (standIn.Exists())
        {
            services.AddStandInSignIn(standIn);
        }
        services.AddMsalAuthentication(options =>
        {
            configuration.Bind(AzureAdB2CSectionName, options.ProviderOptions.Authentication);
            string[]? scopes = configuration.GetSection($"{AzureAdB2CSectionName}:DefaultAccessTokenScopes").Get<string[]>();
            foreach (string scope in scopes ?? Array.Empty<string>())
            {
                options.ProviderOptions.DefaultAccessTokenScopes.Add(scope);
            }
        });
        // AddRemoteAuthentication also registers SignOutSessionStateManager, which the library's components inject.

        // Authorization: the portal pages need a signed-in user whose e-mail domain the web API permits.
        services.AddAuthorizationCore(options =>
            options.AddPolicy(IsPermittedDomainPolicyName, IsPermittedDomainPolicy.IsPermittedDomainsPolicy()));
        services.AddScoped<IAuthorizationHandler, IsPermittedDomainAuthorizationHandler>();

        // One application state per browser session.
        services.AddScoped<IApplicationState, ApplicationState>();
        services.AddScoped<IApplicationStateService, ApplicationStateService>();

        services.AddBlazorBootstrap();

        return services;
    }

    internal static Uri GetTOSWebApiBaseAddress(IConfiguration configuration)
    {
        string? value = configuration[TOSWebApiBaseAddressKey];
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException($"The setting '{TOSWebApiBaseAddressKey}' is missing.");
        }
        return new Uri(value, UriKind.Absolute);
    }
}
