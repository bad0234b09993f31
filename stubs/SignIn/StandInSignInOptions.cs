// Stand-in for Azure AD B2C sign-in: the user that the stand-in signs in (settings section AzureAdB2C:StandIn).
namespace SignIn;

/// <summary>
/// The account the stand-in signs in. Each value becomes the claim the portal reads (see
/// BELMEZA.TOS.Web.Shared.Extensions.Extensions).
/// </summary>
public class StandInSignInOptions
{
    /// <summary>E-mail address: claim "emails"; also the access token's value sent to the web API.</summary>
    public string Email { get; set; } = string.Empty;

    /// <summary>Display name: the identity's Name (shown in the top bar).</summary>
    public string Name { get; set; } = string.Empty;

    public string TitleCompanyName { get; set; } = string.Empty;

    public string TitleCompanyDescription { get; set; } = string.Empty;

    /// <summary>Claim "name", read by GetContactName.</summary>
    public string ContactName { get; set; } = string.Empty;

    public string ContactPhoneNumber { get; set; } = string.Empty;
}
