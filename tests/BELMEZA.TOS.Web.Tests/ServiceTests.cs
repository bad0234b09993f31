/*
 * Exercises loading of configuration into ApplicationState and the permitted-domain authorization
 * handler, both of which talk over a named HttpClient whose primary handler is the test's
 * FakeWebApi. Each test first scripts answers or failures per route on the fake. It then builds
 * the code under test with a factory from HttpClientFactory and runs it. Finally it checks both
 * the recorded route sequence and the resulting state or authorization outcome.
 */
using System.Net;
using System.Security.Claims;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Web.RCL.Security.Authorization;
using BELMEZA.TOS.Web.RCL.Services;
using BELMEZA.TOS.Web.Shared.Extensions;
using BELMEZA.TOS.Web.Shared.Security.Authorization;
using BELMEZA.TOS.Web.Shared.State;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>
/// The configuration loader and the permitted-domain handler, against the fake web API.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// xUnit constructs the class anew for each test, so every test gets its own fake with empty
    /// Routes and Calls.
    /// </summary>
    private readonly FakeWebApi _api = new();

    /// <summary>
    /// Every client created from this factory passes its requests to the same _api instance, so
    /// calls made by the code under test show up in the fake's record.
    /// </summary>
    private IHttpClientFactory HttpClientFactory()
    {
        var services = new ServiceCollection();
        services.AddHttpClient("TOSWebApi", client => client.BaseAddress = new Uri("http://127.0.0.1:5100/"))
                .ConfigurePrimaryHttpMessageHandler(() => _api);
        return services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    }

    [Fact]
    public async Task StoreConfigurationValues_stores_the_lists_in_order()
    {
        _api.Answer("GET configuration/applicationHours", new[] { new ApplicationHour { Day = "Monday", Start = "07:00", End = "18:00" } })
            .Answer("GET configuration/states", new[] { new USState { Name = "Colorado", Value = "CO" } })
            .Answer("GET configuration/emailconfiguration", new { })
            .Answer("GET configuration/errorconfiguration", new ErrorConfiguration { Message = new() { One = "one", Two = "two" } })
            .Answer("GET configuration/dwdbusinessdaysconfiguration", new DWDBusinessDayConfiguration { Minimum = "2", Maximum = "12" });
        var state = new ApplicationState();

        await new ApplicationStateService(NullLogger<ApplicationStateService>.Instance, state, HttpClientFactory()).StoreConfigurationValues();

        // Each configuration route is requested once, in exactly this sequence.
        Assert.Equal(new[] { "GET configuration/applicationHours", "GET configuration/states", "GET configuration/emailconfiguration",
                             "GET configuration/errorconfiguration", "GET configuration/dwdbusinessdaysconfiguration" }, _api.Routes);
        Assert.Equal("07:00", state.ApplicationHourList.Single().Start);
        Assert.Equal("CO", state.USStateList.Single().Value);
        Assert.NotNull(state.EmailConfiguration);
        Assert.Equal("two", state.ErrorConfiguration.Message.Two);
        Assert.Equal("12", state.DWDBusinessDayConfiguration.Maximum);
    }

    [Fact]
    public async Task StoreConfigurationValues_stops_at_the_first_failing_call()
    {
        // Only the first route gets an answer. The second is scripted to fail, and the test
        // expects that to surface as HttpRequestException.
        _api.Answer("GET configuration/applicationHours", new[] { new ApplicationHour { Day = "Monday" } })
            .Fail("GET configuration/states");
        var state = new ApplicationState();

        await Assert.ThrowsAsync<HttpRequestException>(() =>
            new ApplicationStateService(NullLogger<ApplicationStateService>.Instance, state, HttpClientFactory()).StoreConfigurationValues());

        // No route after the failing one is requested.
        Assert.Equal(new[] { "GET configuration/applicationHours", "GET configuration/states" }, _api.Routes);
        // Lists stored before the failure stay in state while later ones stay null, so nothing is
        // rolled back.
        Assert.Single(state.ApplicationHourList);
        Assert.Null(state.USStateList);
        Assert.Null(state.ErrorConfiguration);
    }

    /// <summary>
    /// Rows trace the gate. Signed in with an email claim and OK gives success after one call.
    /// Forbidden gives one call and no success. A missing email claim, or no sign-in, gives no call
    /// and no success.
    /// </summary>
    [Theory]
    [InlineData(true, "casey@summittitle.example", HttpStatusCode.OK, true, 1)]
    [InlineData(true, "casey@summittitle.example", HttpStatusCode.Forbidden, false, 1)]
    [InlineData(true, null, HttpStatusCode.OK, false, 0)]
    [InlineData(false, "casey@summittitle.example", HttpStatusCode.OK, false, 0)]
    public async Task IsPermittedDomainAuthorizationHandler_succeeds_only_for_a_permitted_signed_in_user(bool signedIn, string? email, HttpStatusCode status, bool succeeds, int calls)
    {
        // The route is answered in every row, so a call count of zero shows the handler skipped
        // the request rather than lacking a reply.
        _api.Answer("GET account/ispermitted", "", status);
        var claims = email == null ? Array.Empty<Claim>() : new[] { new Claim(Extensions.EmailClaimType, email) };
        // A null authentication type leaves the identity unauthenticated, which is how the
        // signed-out row is built.
        var user = new ClaimsPrincipal(new ClaimsIdentity(claims, signedIn ? "test" : null));
        var requirement = new IsPermittedDomainRequirement();
        var context = new AuthorizationHandlerContext(new[] { requirement }, user, null);

        await new IsPermittedDomainAuthorizationHandler(HttpClientFactory()).HandleAsync(context);

        Assert.Equal(succeeds, context.HasSucceeded);
        Assert.Equal(calls, _api.Calls.Count);
    }
}
