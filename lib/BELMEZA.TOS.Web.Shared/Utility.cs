using BELMEZA.TOS.Shared.Models.Input;

namespace BELMEZA.TOS.Web.Shared;

public static class Utility
{
    /// <summary>
    /// True only while the current time lies inside the hours configured for the current day.
    /// </summary>
    public static bool IsApplicationAvailable(List<ApplicationHour> applicationHours)
    {
        DateTime now = DateTime.Now;
        // Compared to the minute, so an End of 23:59 keeps the portal open through that minute.
        TimeSpan time = new TimeSpan(now.Hour, now.Minute, 0);
        return applicationHours?.Any(hour =>
            string.Equals(hour.Day, now.DayOfWeek.ToString(), StringComparison.OrdinalIgnoreCase)
            && TimeSpan.TryParse(hour.Start, out TimeSpan start)
            && TimeSpan.TryParse(hour.End, out TimeSpan end)
            && time >= start && time <= end) == true;
    }
}
