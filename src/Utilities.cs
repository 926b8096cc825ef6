// CheckAppInstallation stands in for the phone's answer whether another app is installed: none is
// here, so the shop always offers the other game.
using System;

/// <summary>
/// Formatting of cash and durations, and the offline time between a saved stamp and now.
/// </summary>
public static class Utilities
{
    private static readonly string[] units = { "", "K", "M", "B", "T", "aa", "ab", "ac", "ad", "ae", "af", "ag", "ah", "ai", "aj" };

    /// <summary>
    /// Short cash text: below 1000 the whole number, above that at most two decimals and a unit
    /// per thousand, e.g. 1234 gives 1.23K and 5600000 gives 5.6M.
    /// </summary>
    public static string ConvertCash(double cash)
    {
        double value = Math.Floor(Math.Abs(cash));
        int unit = 0;

        while (value >= 1000 && unit < units.Length - 1)
        {
            value /= 1000;
            unit++;
        }

        string text = unit == 0 ? value.ToString("0") : (Math.Floor(value * 100) / 100).ToString("0.##");
        return (cash < 0 ? "-" : "") + text + units[unit];
    }

    /// <summary>
    /// Duration text: hours and minutes from an hour on, minutes and seconds from a minute on, else
    /// seconds; e.g. 3725 gives 1h 02m.
    /// </summary>
    public static string ConvertTime(int seconds)
    {
        if (seconds < 0)
            seconds = 0;

        if (seconds >= 3600)
            return (seconds / 3600) + "h " + (seconds % 3600 / 60).ToString("00") + "m";

        if (seconds >= 60)
            return (seconds / 60) + "m " + (seconds % 60).ToString("00") + "s";

        return seconds + "s";
    }

    /// <summary>
    /// Whole seconds from a DateTime.Now stamp to now. An empty or unreadable stamp, or one in the
    /// future, counts as no time away.
    /// </summary>
    public static int GetOfflineTime(string stamp)
    {
        if (string.IsNullOrEmpty(stamp) || !DateTime.TryParse(stamp, out DateTime time))
            return 0;

        double seconds = (DateTime.Now - time).TotalSeconds;

        if (seconds <= 0)
            return 0;

        return seconds >= int.MaxValue ? int.MaxValue : (int)seconds;
    }

    /// <summary>
    /// Whether another app is installed on the device. No other apps are installed here.
    /// </summary>
    public static bool CheckAppInstallation(string packageName)
    {
        return false;
    }
}
