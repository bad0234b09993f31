/*
 * Renders the whole App through its router at the faq route in three cases: signed out, signed in
 * but refused, and signed in and permitted. For each it checks whether the app lands on the login
 * page, shows the not-permitted message or shows the FAQ text, and checks that the permission
 * request carries the e-mail as its bearer token.
 */
using System.Net;
using Bunit;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>Job 1: sign-in and the permitted-domain check, through the host's router.</summary>
public class SignInTests : PortalTest
{
    [Theory]
    [InlineData(false, HttpStatusCode.OK, "login")]
    [InlineData(true, HttpStatusCode.Forbidden, "notPermitted")]
    [InlineData(true, HttpStatusCode.OK, "page")]
    public void App_sends_visitors_to_login_and_shows_portal_pages_only_to_permitted_domains(bool signedIn, HttpStatusCode permitted, string expected)
    {
        SignIn(signedIn ? Email : null);
        JSInterop.SetupVoid("sessionStorage.setItem", _ => true); // the login page's sign-in stays in progress
        Api.Answer("GET account/ispermitted", "", permitted);
        Nav.NavigateTo("faq");

        var cut = Render<App>();

        cut.WaitForAssertion(() =>
        {
            Assert.Equal(expected == "login", Nav.Uri.EndsWith("/authentication/login"));
            Assert.Equal(expected == "notPermitted", cut.FindAll("#notPermittedMessage").Count == 1);
            Assert.Equal(expected == "page", cut.Markup.Contains("Frequently Asked Questions"));
        });
        // A signed-out visitor is sent to login before any permission check, so the route may
        // appear only when signedIn is true.
        Assert.Equal(signedIn, Api.Routes.Contains("GET account/ispermitted"));
        if (signedIn)
        {
            Assert.Equal("Bearer " + Email, Api.Last("GET account/ispermitted").Headers["Authorization"]);
        }
    }
}
