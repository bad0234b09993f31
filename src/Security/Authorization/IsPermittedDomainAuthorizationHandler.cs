/*
 * Meets IsPermittedDomainRequirement for an authenticated user whose claims give an email domain,
 * but only when the web API's account/ispermitted endpoint answers with a success status.
 */
using BELMEZA.TOS.Web.Shared.Extensions;
using BELMEZA.TOS.Web.Shared.Security.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace BELMEZA.TOS.Web.RCL.Security.Authorization;

public class IsPermittedDomainAuthorizationHandler : AuthorizationHandler<IsPermittedDomainRequirement>
{
    private readonly IHttpClientFactory _httpClientFactory;

    public IsPermittedDomainAuthorizationHandler(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    protected override async Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        IsPermittedDomainRequirement requirement)
    {
        if (context.User?.Identity?.IsAuthenticated == true)
        {
            string domain = context.User.GetEmailAddressDomain();
            string titleCompanyName = context.User.GetTitleCompanyName();

            // An empty domain skips the API call. Fail is never called here, so in every failing
            // case the requirement simply stays unmet.
            if (!string.IsNullOrEmpty(domain) && await DomainExists(domain, titleCompanyName))
            {
                context.Succeed(requirement);
            }
        }
    }

    private async Task<bool> DomainExists(string domain, string titleCompanyName)
    {
        HttpResponseMessage response = await _httpClientFactory.CreateClient("TOSWebApi").GetAsync("account/ispermitted");
        return response.IsSuccessStatusCode;
    }
}
