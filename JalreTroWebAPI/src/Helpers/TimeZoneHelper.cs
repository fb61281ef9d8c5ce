/*
 * Resolves a UTC+8 Singapore time zone on any OS. GetSelectedTimeZone routes every input to
 * GetSingaporeTimeZone, which tries the Windows and IANA IDs in an OS-preferred order and then
 * scans the system zones for a fixed UTC+8 zone. It throws only when no such zone exists. TryFind
 * wraps each lookup so that a missing ID gives false instead of an exception.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace JalreTro.WebAPI.Helpers;

public static class TimeZoneHelper
{
    public static TimeZoneInfo GetSelectedTimeZone(string timeZone)
    {
        // Both known IDs and any other string, null included, give the same Singapore zone.
        return timeZone switch
        {
            "Singapore Standard Time" => GetSingaporeTimeZone(),
            "Asia/Singapore" => GetSingaporeTimeZone(),
            _ => GetSingaporeTimeZone()
        };
    }

    /// <summary>
    /// Get the Singapore / Malaysia TimeZoneInfo in a cross-platform safe way.
    /// 
    /// - Windows:    Singapore Standard Time
    /// - Linux/macOS: Asia/Singapore
    /// - Any UTC+8: first valid fallback if both above fail
    /// </summary>
    public static TimeZoneInfo GetSingaporeTimeZone()
    {
        const string windowsSgId = "Singapore Standard Time";
        const string linuxSgId = "Asia/Singapore";

        // 1) Preferred ID depends on OS
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Only the ID native to the current OS is tried here, and both IDs are tried again
            // below as fallbacks.
            if (TryFind(windowsSgId, out var tz))
                return tz!;
        }
        else
        {
            if (TryFind(linuxSgId, out var tz))
                return tz!;
        }

        // 2) Fallbacks: cross-platform IDs
        if (TryFind(linuxSgId, out var byLinux))
            return byLinux!;

        if (TryFind(windowsSgId, out var byWindows))
            return byWindows!;

        // 3) Last resort: any UTC+8 zone with "Singapore" / "Kuala" in id/display
        var fallback =
            TimeZoneInfo.GetSystemTimeZones()
                .FirstOrDefault(z =>
                    z.BaseUtcOffset == TimeSpan.FromHours(8) &&
                    !z.SupportsDaylightSavingTime &&
                    (z.Id.Contains("Singapore", StringComparison.OrdinalIgnoreCase) ||
                     z.Id.Contains("Kuala", StringComparison.OrdinalIgnoreCase) ||
                     z.DisplayName.Contains("Singapore", StringComparison.OrdinalIgnoreCase) ||
                     z.DisplayName.Contains("Kuala", StringComparison.OrdinalIgnoreCase) ||
                     z.DisplayName.Contains("Malaysia", StringComparison.OrdinalIgnoreCase)));

        // A zone passes only with a +8 base offset, no daylight saving, and Singapore, Kuala or
        // Malaysia in its ID or display name, ignoring case.
        if (fallback != null)
            return fallback;

        // 4) Absolutely last resort
        fallback =
            TimeZoneInfo.GetSystemTimeZones()
                .FirstOrDefault(z =>
                    z.BaseUtcOffset == TimeSpan.FromHours(8) &&
                    !z.SupportsDaylightSavingTime);

        // Otherwise the first fixed +8 zone of any name is taken, in GetSystemTimeZones order.
        if (fallback != null)
            return fallback;

        throw new TimeZoneNotFoundException(
            "Could not resolve a UTC+08:00 (Singapore/Malaysia) timezone on this system.");
    }

    /// <summary>
    /// Any exception from the lookup gives false with a null zone, not only
    /// TimeZoneNotFoundException.
    /// </summary>
    private static bool TryFind(string id, out TimeZoneInfo? tz)
    {
        try
        {
            tz = TimeZoneInfo.FindSystemTimeZoneById(id);
            return true;
        }
        catch
        {
            tz = null;
            return false;
        }
    }
}
