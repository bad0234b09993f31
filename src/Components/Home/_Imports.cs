using BELMEZA.TOS.Web.RCL.Components.Home.PendingTransfer;
using Microsoft.AspNetCore.Components;

namespace BELMEZA.TOS.Web.RCL.Components.Home
{
    /// <summary>
    /// Holds no members; it exists only to carry the using directives above.
    /// </summary>
    public class _Imports : ComponentBase
    {
    }
}
