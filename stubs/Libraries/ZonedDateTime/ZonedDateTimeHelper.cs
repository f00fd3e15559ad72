// Stand-in for the ZonedDateTime library, which no package registry here serves: the current
// wall-clock time in Asia/Bangkok, where the program's business dates are kept.
namespace ZonedDateTime;

public static class ZonedDateTimeHelper
{
    private static readonly TimeZoneInfo Bangkok = TimeZoneInfo.FindSystemTimeZoneById("Asia/Bangkok");

    public static DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, Bangkok);
}
