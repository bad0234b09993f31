using System.Text.Json;

namespace BELMEZA.TOS.Shared;

/// <summary>
/// Date and text helpers shared by the portal. A DWD business day is a Monday to Friday that is
/// not one of the utility's holidays.
/// </summary>
public static class Util
{
    /// <summary>
    /// Counts n business days on from date and returns the day reached as MM/dd/yyyy. With
    /// countStartDate the date itself, when it is a business day, is the first of the n.
    /// </summary>
    public static string GetDWDDateAfterNBusinessDays(DateTime date, int n, bool countStartDate)
    {
        DateTime day = date.Date;
        int counted = countStartDate && IsDWDBusinessDay(day) ? 1 : 0;
        while (counted < n)
        {
            day = day.AddDays(1);
            if (IsDWDBusinessDay(day))
            {
                counted++;
            }
        }
        return day.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The utility's holidays of the year, each on the weekday it is observed: a holiday on a
    /// Saturday is kept the Friday before, one on a Sunday the Monday after.
    /// </summary>
    public static IEnumerable<DateTime> GetDWDHolidaysForYear(int year)
    {
        DateTime[] holidays =
        {
            Observed(new DateTime(year, 1, 1)),          // New Year's Day
            NthWeekday(year, 1, DayOfWeek.Monday, 3),    // Martin Luther King Jr. Day
            NthWeekday(year, 2, DayOfWeek.Monday, 3),    // Presidents' Day
            LastWeekday(year, 5, DayOfWeek.Monday),      // Memorial Day
            Observed(new DateTime(year, 7, 4)),          // Independence Day
            NthWeekday(year, 9, DayOfWeek.Monday, 1),    // Labor Day
            NthWeekday(year, 11, DayOfWeek.Thursday, 4), // Thanksgiving Day
            NthWeekday(year, 11, DayOfWeek.Thursday, 4).AddDays(1), // Day after Thanksgiving
            Observed(new DateTime(year, 12, 25))         // Christmas Day
        };
        return holidays;
    }

    /// <summary>
    /// FNV-1a over the UTF-16 code units: unlike string.GetHashCode, the same text gives the same
    /// value in every run.
    /// </summary>
    public static int GetDeterministicHashCode(string value)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in value)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }

    public static string SerializeObject(object value) => JsonSerializer.Serialize(value);

    private static bool IsDWDBusinessDay(DateTime day) =>
        day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday
        && !GetDWDHolidaysForYear(day.Year).Concat(GetDWDHolidaysForYear(day.Year + 1)).Contains(day.Date);

    private static DateTime Observed(DateTime holiday) => holiday.DayOfWeek switch
    {
        DayOfWeek.Saturday => holiday.AddDays(-1),
        DayOfWeek.Sunday => holiday.AddDays(1),
        _ => holiday
    };

    private static DateTime NthWeekday(int year, int month, DayOfWeek weekday, int nth)
    {
        DateTime first = new DateTime(year, month, 1);
        return first.AddDays(((int)weekday - (int)first.DayOfWeek + 7) % 7 + 7 * (nth - 1));
    }

    private static DateTime LastWeekday(int year, int month, DayOfWeek weekday)
    {
        DateTime last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
        return last.AddDays(-(((int)last.DayOfWeek - (int)weekday + 7) % 7));
    }
}
