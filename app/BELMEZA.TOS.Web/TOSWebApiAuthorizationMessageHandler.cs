using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace BELMEZA.TOS.Web;

/// <summary>
/// The framework's AuthorizationMessageHandler, authorized for the web API's base address (setting
/// TOSWebApi:BaseAddress): requests to the web API carry "Authorization: Bearer &lt;access token&gt;".
/// </summary>
public class TOSWebApiAuthorizationMessageHandler : AuthorizationMessageHandler
{
    public TOSWebApiAuthorizationMessageHandler(IAccessTokenProvider provider, NavigationManager navigation, IConfiguration configuration)
        : base(provider, navigation)
    {
        ConfigureHandler(authorizedUrls: new[] { TransferOfServicePortal.GetTOSWebApiBaseAddress(configuration).AbsoluteUri });
    }
}
