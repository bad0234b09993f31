/*
 * Calls the business-day, holiday, hash, opening-hour, claim and query-string helpers directly,
 * without rendering any component. Only the last test creates a bUnit context, and it uses it just
 * for its NavigationManager. Every expected value is fixed except in the opening-hours test, which
 * builds its input from the weekday names of today and tomorrow.
 */
using System.Security.Claims;
using BELMEZA.TOS.Shared;
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Web.Shared;
using BELMEZA.TOS.Web.Shared.Extensions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>
/// The business-day, opening-hour, claim and query-string rules the jobs rest on.
/// </summary>
public class RuleTests
{
    [Theory]
    [InlineData("2026-12-04", 1, "12/07/2026")] // Friday: the weekend is skipped
    [InlineData("2026-11-25", 1, "11/30/2026")] // Thanksgiving and the day after are skipped
    [InlineData("2026-12-30", 2, "01/04/2027")] // across New Year: Jan 1 2027 is a holiday
    [InlineData("2027-12-30", 1, "01/03/2028")] // New Year 2028 falls on Saturday, observed Friday Dec 31 2027
    [InlineData("2026-12-14", 12, "12/31/2026")] // Christmas (Friday Dec 25) is skipped in a long span
    public void GetDWDDateAfterNBusinessDays_counts_only_weekdays_that_are_not_holidays(string start, int n, string expected)
    {
        // Compared as MM/dd/yyyy text. For the long span, 12 business days from Monday the 14th
        // are 15–18, 21–24 and then 28–31, with the 25th skipped, so the count ends on the 31st.
        Assert.Equal(expected, Util.GetDWDDateAfterNBusinessDays(DateTime.Parse(start), n, false));
    }

    [Fact]
    public void GetDWDHolidaysForYear_moves_weekend_holidays_to_the_observed_weekday()
    {
        List<DateTime> holidays = Util.GetDWDHolidaysForYear(2026).ToList();

        Assert.Contains(new DateTime(2026, 7, 3), holidays);   // July 4 2026 is a Saturday
        Assert.DoesNotContain(new DateTime(2026, 7, 4), holidays);
        Assert.Contains(new DateTime(2026, 11, 26), holidays); // fourth Thursday of November
        // DayOfWeek 1 to 5 is Monday to Friday, so no listed holiday falls on a weekend.
        Assert.All(holidays, day => Assert.InRange((int)day.DayOfWeek, 1, 5));
    }

    [Fact]
    public void GetDeterministicHashCode_changes_with_the_text_and_not_between_calls()
    {
        string text = Util.SerializeObject(new UpdateFormInput { TransferDate = "12/18/2026", Name = "JOHN DOE" });

        // string.Copy gives a separate instance with the same characters, so equal results show
        // the hash depends on the content alone.
        Assert.Equal(Util.GetDeterministicHashCode(text), Util.GetDeterministicHashCode(string.Copy(text)));
        // Changing the 18 to 21 changes the date in the text, and that must change the hash.
        Assert.NotEqual(Util.GetDeterministicHashCode(text), Util.GetDeterministicHashCode(text.Replace("18", "21")));
    }

    [Fact]
    public void IsApplicationAvailable_only_inside_the_hours_of_the_current_day()
    {
        string today = DateTime.Now.DayOfWeek.ToString();
        string tomorrow = DateTime.Now.AddDays(1).DayOfWeek.ToString();

        Assert.True(Utility.IsApplicationAvailable(new() { new ApplicationHour { Day = today, Start = "00:00", End = "23:59" } }));
        // An entry only for tomorrow leaves today without hours, so the application counts as
        // closed.
        Assert.False(Utility.IsApplicationAvailable(new() { new ApplicationHour { Day = tomorrow, Start = "00:00", End = "23:59" } }));
    }

    [Fact]
    public void GetEmailAddressDomain_is_the_part_after_the_at_sign_or_empty()
    {
        // The "test" authentication type makes the identity authenticated, and the claim uses the
        // type the extension reads.
        var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(Extensions.EmailClaimType, "casey.closer@summittitle.example") }, "test"));

        Assert.Equal("summittitle.example", user.GetEmailAddressDomain());
        // No e-mail claim gives an empty string, not null.
        Assert.Equal("", new ClaimsPrincipal(new ClaimsIdentity()).GetEmailAddressDomain());
    }

    [Fact]
    public void TryGetQueryString_reads_a_present_value_and_reports_an_absent_one()
    {
        using var context = new BunitContext();
        NavigationManager navigation = context.Services.GetRequiredService<NavigationManager>();
        // The relative address is resolved against bUnit's base URI before the query is read.
        navigation.NavigateTo("passwordreset-callback?state=12345&error=access_denied");

        // The value is converted to the type of the out parameter, int here.
        Assert.True(navigation.TryGetQueryString("state", out int state));
        Assert.Equal(12345, state);
        // A missing key returns false and leaves the out value null.
        Assert.False(navigation.TryGetQueryString("error_description", out string description));
        Assert.Null(description);
    }
}
