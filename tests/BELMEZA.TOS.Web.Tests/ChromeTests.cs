/*
 * Renders single portal components on PortalTest's fakes and checks their markup, the JavaScript
 * interop calls they make and the address the navigation manager ends at. The user-flow cases
 * compare the B2C authorize address only in pieces: its start, and its end from state on.
 */
using System.Web;
using BELMEZA.TOS.Web.RCL.Components.Account.LoginFailed;
using BELMEZA.TOS.Web.RCL.Components.Account.UserFlowSharedCallback;
using BELMEZA.TOS.Web.RCL.Components.FAQ;
using BELMEZA.TOS.Web.RCL.Components.Help;
using BELMEZA.TOS.Web.RCL.Components.JQuery;
using BELMEZA.TOS.Web.RCL.Shared.Chrome;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>Job 12: FAQ and Help.</summary>
public class FaqHelpTests : PortalTest
{
    [Theory]
    [InlineData(typeof(FAQComponent), "faqNavLink", "Frequently Asked Questions")]
    [InlineData(typeof(HelpComponent), "helpNavLink", "We are here to help")]
    public void The_page_shows_its_text_and_makes_its_nav_link_the_only_active_one(Type page, string navLink, string text)
    {
        var cut = Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });

        Assert.Contains(text, cut.Markup);
        // The exact sequence requires the page to clear every nav link before marking its own,
        // with no other interop call during the render.
        Assert.Equal(new[] { "tos.clearActiveNavLinks", "tos.setNavLinkToActive" }, JSInterop.Invocations.Select(i => i.Identifier));
        Assert.Equal(navLink, JSInterop.VerifyInvoke("tos.setNavLinkToActive").Arguments.Single());
    }
}

/// <summary>Job 13: the top bar menu.</summary>
public class TopNavMenuTests : PortalTest
{
    [Fact]
    public async Task Sign_Out_records_the_state_and_logs_out_and_Edit_Profile_opens_the_B2C_user_flow()
    {
        // The menu gets the signed-in user only through CascadingAuthenticationState, which may
        // resolve after the first render, so the name is awaited.
        var menu = Render<CascadingAuthenticationState>(p => p.AddChildContent<TopNavMenu>());
        menu.WaitForAssertion(() => Assert.Contains("Casey Closer", menu.Markup));

        await Click(menu.FindAll("a").First(a => a.TextContent.Trim() == "Sign Out"));
        // Only the key is checked: some setItem key must end with SignOutState, whatever value is
        // stored.
        Assert.Contains(JSInterop.Invocations["sessionStorage.setItem"], i => i.Arguments[0]!.ToString()!.EndsWith("SignOutState"));
        Assert.Equal("http://localhost/authentication/logout", Nav.Uri);

        await Click(menu.FindAll("a").First(a => a.TextContent.Trim() == "Edit Profile"));
        // The nonce is not compared: the address is checked up to "nonce=", and from "&state=" on.
        Assert.StartsWith("http://127.0.0.1:5100/b2c/authorize?client_id=client-1&redirect_uri=" + HttpUtility.UrlEncode("http://localhost/profileediting-callback")
                          + "&response_mode=query&response_type=id_token&scope=openid&nonce=", Nav.Uri);
        Assert.EndsWith("&state=12345&p=B2C_1_profile_editing", Nav.Uri);
    }
}

/// <summary>Job 14: the account pages.</summary>
public class AccountPageTests : PortalTest
{
    [Theory]
    [InlineData("profileediting-callback?state=12345", "authentication/logout")]
    [InlineData("passwordreset-callback?state=12345&error=access_denied", "")]
    [InlineData("passwordreset-callback?state=12345&error=server_error&error_description=broken", "error")]
    public void The_user_flow_callback_signs_out_after_profile_editing_returns_home_after_password_reset_and_reports_errors(string callback, string page)
    {
        Nav.NavigateTo(callback);

        Render<UserFlowSharedCallbackComponent>();

        // Profile editing ends in logout, a password-reset access_denied goes home (""), and any
        // other error goes to the error page.
        Assert.Equal("http://localhost/" + page, Nav.Uri);
    }

    [Theory]
    [InlineData("AADB2C90118: The user has forgotten their password.", "http://127.0.0.1:5100/b2c/authorize?client_id=client-1&redirect_uri=http%3a%2f%2flocalhost%2fpasswordreset-callback", "&state=12345&p=B2C_1_password_reset")]
    [InlineData("AADB2C90091: The user cancelled.", "http://localhost/authentication/login", "")]
    public void A_failed_login_goes_to_password_reset_for_AADB2C90118_and_back_to_login_otherwise(string message, string start, string end)
    {
        Nav.NavigateTo("authentication/login-failed?message=" + Uri.EscapeDataString(message));

        Render<LoginFailedComponent>();

        // AADB2C90118 starts the password-reset flow with its callback and policy, and any other
        // message returns to login, where the empty end always matches.
        Assert.StartsWith(start, Nav.Uri);
        Assert.EndsWith(end, Nav.Uri);
    }
}

/// <summary>Job 15: the address box.</summary>
public class GoogleMapAddressTests : PortalTest
{
    [Fact]
    public void The_address_box_renders_the_location_input_and_starts_the_autocomplete()
    {
        var cut = Render<GoogleMapAddressComponent>();

        Assert.NotNull(cut.Find("input#mailing-Address"));
        // VerifyInvoke throws when initAutocomplete was never called, so this line is the
        // assertion.
        JSInterop.VerifyInvoke("initAutocomplete");
    }
}
