/*
 * Marks the Help navigation link active once, after the first render, through SetNavLinkToActive
 * from PageComponentBase; any failure is logged and redirects to /error.
 */
using BELMEZA.TOS.Web.RCL.Components._Base;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace BELMEZA.TOS.Web.RCL.Components.Help;

public partial class HelpComponent : PageComponentBase
{
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                await SetNavLinkToActive("helpNavLink");
            }
            catch (Exception e)
            {
                Logger.LogError(e, e.Message);
                Navigation.NavigateTo("/error");
            }
        }
    }
}
