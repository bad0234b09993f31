/*
 * Builds a policy that requires an authenticated user plus IsPermittedDomainRequirement, which
 * IsPermittedDomainAuthorizationHandler checks through the web API.
 */
using BELMEZA.TOS.Web.Shared.Security.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace BELMEZA.TOS.Web.RCL.Security.Authorization;

public class IsPermittedDomainPolicy
{
    public static AuthorizationPolicy IsPermittedDomainsPolicy() =>
        new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .AddRequirements(new IsPermittedDomainRequirement())
            .Build();
}
