using BlazorBootstrap;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Web.RCL.Services.Interfaces;
using BELMEZA.TOS.Web.Shared.State;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace BELMEZA.TOS.Web.RCL.Components._Base;

public class PageComponentBase : ComponentBase
{
    [Inject]
    protected ILogger<PageComponentBase> Logger { get; set; }

    [Inject]
    protected NavigationManager Navigation { get; set; }

    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    [Inject]
    protected IApplicationStateService ApplicationStateService { get; set; }

    [Inject]
    protected IApplicationState ApplicationState { get; set; }

    [Inject]
    protected IHttpClientFactory HttpClientFactory { get; set; }

    [Inject]
    protected ToastService ToastService { get; set; }

    [Inject]
    protected ModalService ModalService { get; set; }

    /// <summary>
    /// This function is used to clear all menu links as active and set the specified menu link as active.
    /// </summary>
    /// <param name="navItem">Indicate the menu link that must be in active state.</param>
    protected async Task SetNavLinkToActive(string navItem)
    {
        // Clearing comes first, so only navItem is left active.
        await JsRuntime.InvokeVoidAsync("tos.clearActiveNavLinks");
        await JsRuntime.InvokeVoidAsync("tos.setNavLinkToActive", navItem);
    }

    /// <summary>
    /// This function handles all API calls to log information to the Audit table under the Database.
    /// </summary>
    /// <param name="request">Inidcate the request to be added to the audit table.</param>        
    /// <exception cref="Exception"></exception>
    protected async Task AddAudit(Audit request)
    {
        HttpResponseMessage httpResponse = await HttpClientFactory.CreateClient("TOSWebApi").PostAsJsonAsync("audit", request);
        if (!httpResponse.IsSuccessStatusCode)
        {
            throw new Exception(await httpResponse.Content.ReadAsStringAsync());
        }
    }

    /// <summary>
    /// Never returns false. A failed send throws with the response body instead.
    /// </summary>
    protected async Task<bool> SendEmail(MandrilSendEmailRequest request)
    {
        HttpResponseMessage mandrilSendEmailHttpResponse = await HttpClientFactory.CreateClient("TOSWebApi").PostAsJsonAsync("MandrillSendEmail", request);
        if (!mandrilSendEmailHttpResponse.IsSuccessStatusCode)
        {
            throw new Exception(await mandrilSendEmailHttpResponse.Content.ReadAsStringAsync());
        }
        return true;
    }

    protected bool _isLoading = true;
}
