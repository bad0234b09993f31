using BELMEZA.TOS.Shared.RCL.Components.AccountReference;
using BELMEZA.TOS.Shared.RCL.Components.EntityOption;
using BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer;
using Microsoft.AspNetCore.Components;
using static BELMEZA.TOS.Web.RCL.Components.Home.NewTransferOfService.NewTransferOfServiceComponent;

namespace BELMEZA.TOS.Web.RCL.Components.Home
{
    /// <summary>
    /// Holds no members; it exists only to carry the using directives above.
    /// </summary>
    public class _Imports : ComponentBase
    {
    }
}
