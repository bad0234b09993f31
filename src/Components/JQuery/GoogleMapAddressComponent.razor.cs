/*
 * After the first render only, calls the JavaScript function initAutocomplete, once the
 * component's markup has been rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BELMEZA.TOS.Web.RCL.Components.JQuery;

public partial class GoogleMapAddressComponent
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    private string? _googlePlaceData = null;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initAutocomplete");
        }
    }
}
