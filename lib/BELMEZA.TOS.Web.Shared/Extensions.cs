using System.Globalization;
using System.Security.Claims;
using System.Web;
using Microsoft.AspNetCore.Components;

namespace BELMEZA.TOS.Web.Shared.Extensions;

public static class Extensions
{
    // The claim types the portal reads from the signed-in user; the sign-in stand-in issues the same.
    public const string EmailClaimType = "emails";
    public const string TitleCompanyNameClaimType = "extension_TitleCompanyName";
    public const string TitleCompanyDescriptionClaimType = "extension_TitleCompanyDescription";
    public const string ContactNameClaimType = "name";
    public const string ContactPhoneNumberClaimType = "extension_ContactPhoneNumber";

    public static string GetEmailAddress(this ClaimsPrincipal user) => user.FindFirst(EmailClaimType)?.Value!;

    /// <summary>
    /// The part of the e-mail address after '@', or an empty string.
    /// </summary>
    public static string GetEmailAddressDomain(this ClaimsPrincipal user)
    {
        string? email = user.GetEmailAddress();
        int at = email?.LastIndexOf('@') ?? -1;
        return at < 0 ? string.Empty : email!.Substring(at + 1);
    }

    public static string GetTitleCompanyName(this ClaimsPrincipal user) => user.FindFirst(TitleCompanyNameClaimType)?.Value!;

    public static string GetTitleCompanyDescription(this ClaimsPrincipal user) => user.FindFirst(TitleCompanyDescriptionClaimType)?.Value!;

    public static string GetContactName(this ClaimsPrincipal user) => user.FindFirst(ContactNameClaimType)?.Value!;

    public static string GetContactPhoneNumber(this ClaimsPrincipal user) => user.FindFirst(ContactPhoneNumberClaimType)?.Value!;

    /// <summary>
    /// Reads one value of the current URI's query string as T; false when it is absent.
    /// </summary>
    public static bool TryGetQueryString<T>(this NavigationManager navigationManager, string key, out T value)
    {
        string? raw = HttpUtility.ParseQueryString(navigationManager.ToAbsoluteUri(navigationManager.Uri).Query)[key];
        if (raw == null)
        {
            value = default!;
            return false;
        }
        value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
        return true;
    }
}
