// Stand-in for Azure AD B2C sign-in: registers the stand-in in place of the MSAL sign-in service.
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SignIn;

public static class StandInSignInServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="StandInAuthenticationService"/> (scoped) as the AuthenticationStateProvider and
    /// binds <paramref name="section"/> to <see cref="StandInSignInOptions"/>. Call it BEFORE
    /// AddMsalAuthentication/AddRemoteAuthentication: those only TryAdd the AuthenticationStateProvider and
    /// resolve IRemoteAuthenticationService&lt;RemoteAuthenticationState&gt; and IAccessTokenProvider from it,
    /// so this one class serves all three.
    /// </summary>
    public static IServiceCollection AddStandInSignIn(this IServiceCollection services, IConfigurationSection section)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(section);

        services.AddOptions<StandInSignInOptions>().Bind(section);
        services.AddScoped<StandInAuthenticationService>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<StandInAuthenticationService>());
        return services;
    }
}
