using Microsoft.AspNetCore.Authorization;

namespace BELMEZA.TOS.Web.Shared.Security.Authorization;

/// <summary>
/// Met when the signed-in user's e-mail domain belongs to a title company the web API permits.
/// </summary>
public class IsPermittedDomainRequirement : IAuthorizationRequirement
{
}
