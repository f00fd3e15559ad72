// Stand-in for the shared TKSLibrary utility library: fluent setters that replace one part of a
// date and keep the others.
namespace TKSLibrary.FluentDateTime;

public static class DateTimeExtensions
{
    public static DateTime SetMinute(this DateTime value, int minute)
    {
        return value.AddMinutes(minute - value.Minute);
    }

    public static DateTime SetSecond(this DateTime value, int second)
    {
        return value.AddSeconds(second - value.Second);
    }
}
