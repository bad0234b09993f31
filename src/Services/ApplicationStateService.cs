/*
 * Loads application configuration from the web API into the shared IApplicationState.
 * StoreConfigurationValues fetches application hours, US states, email settings, error messages
 * and business-day settings one after another with the same named client, and stores each result
 * once it is deserialized. Components such as the date picker later read these values, for example
 * DWDBusinessDayConfiguration.Minimum, so this call must finish before they use the state.
 */
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Web.RCL.Services.Interfaces;
using BELMEZA.TOS.Web.Shared.State;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace BELMEZA.TOS.Web.RCL.Services;

public class ApplicationStateService : IApplicationStateService
{
    private readonly ILogger<ApplicationStateService> _logger;
    private readonly IApplicationState _applicationState;
    private readonly IHttpClientFactory _httpClientFactory;

    public ApplicationStateService(ILogger<ApplicationStateService> logger,
                                   IApplicationState applicationState,
                                   IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _applicationState = applicationState;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// The calls run strictly in sequence. EnsureSuccessStatusCode throws on the first non-success
    /// response, so values fetched before it stay stored and the later ones keep whatever they held
    /// before. A JSON body of null is stored as null, and later readers must handle that.
    /// </summary>
    public async Task StoreConfigurationValues()
    {
        HttpClient httpClient = _httpClientFactory.CreateClient("TOSWebApi");

        _logger.LogInformation("Retrieving configuration values for application hours...");
        HttpResponseMessage applicationHourHttpResponse = await httpClient.GetAsync("configuration/applicationHours");
        applicationHourHttpResponse.EnsureSuccessStatusCode();
        _logger.LogInformation("Successfully retrieved configuration values application hour.");
        // The deserialized list replaces any earlier list outright rather than being merged into
        // it.
        _applicationState.ApplicationHourList = await applicationHourHttpResponse.Content.ReadFromJsonAsync<List<ApplicationHour>>();

        _logger.LogInformation("Retrieving configuration values for US States...");
        HttpResponseMessage httpResponse = await httpClient.GetAsync("configuration/states");
        httpResponse.EnsureSuccessStatusCode();
        _logger.LogInformation("Successfully retrieved configuration values US States.");
        _applicationState.USStateList = await httpResponse.Content.ReadFromJsonAsync<List<USState>>();

        _logger.LogInformation("Retrieving configuration values for email...");
        HttpResponseMessage emailHttpResponse = await httpClient.GetAsync("configuration/emailconfiguration");
        emailHttpResponse.EnsureSuccessStatusCode();
        _logger.LogInformation("Successfully retrieved configuration values email.");
        EmailConfiguration? emailConfiguration = await emailHttpResponse.Content.ReadFromJsonAsync<EmailConfiguration>();
        _applicationState.EmailConfiguration = emailConfiguration;

        _logger.LogInformation("Retrieving configuration values for error message...");
        HttpResponseMessage errorHttpResponse = await httpClient.GetAsync("configuration/errorconfiguration");
        errorHttpResponse.EnsureSuccessStatusCode();
        _logger.LogInformation("Successfully retrieved configuration values for error message.");
        ErrorConfiguration? errorMessages = await errorHttpResponse.Content.ReadFromJsonAsync<ErrorConfiguration>();
        _applicationState.ErrorConfiguration = errorMessages;

        _logger.LogInformation("Retrieving configuration values for dwd business day...");
        HttpResponseMessage dwdBusinessDayHttpResponse = await httpClient.GetAsync("configuration/dwdbusinessdaysconfiguration");
        dwdBusinessDayHttpResponse.EnsureSuccessStatusCode();
        _logger.LogInformation("Successfully retrieved configuration values for dwd business day.");
        DWDBusinessDayConfiguration? dwdBusinessDayConfiguration = await dwdBusinessDayHttpResponse.Content.ReadFromJsonAsync<DWDBusinessDayConfiguration>();
        // The date picker parses this object's Minimum and Maximum strings with int.Parse, so they
        // must hold whole numbers of business days.
        _applicationState.DWDBusinessDayConfiguration = dwdBusinessDayConfiguration;
    }
}
