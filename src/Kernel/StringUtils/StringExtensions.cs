using System.Globalization;
using TKSLibrary;

namespace valdaRia.Domain.Core.StringUtils;

public static class StringExtensions
{
    /// <summary>
    /// Parses "yyyy-MM-dd"; anything else gives defaultValue.
    /// </summary>
    public static DateTime TryParseToDefaultDateOrDefault(this string value, DateTime defaultValue)
    {
        return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN, DateTimeStyles.None, out var date) ? date : defaultValue;
    }

    /// <summary>
    /// Parses "yyyy-MM-ddTHH:mm:ss" or "yyyy-MM-dd"; anything else gives defaultValue.
    /// </summary>
    public static DateTime TryParseToDefaultDateTimeOrDefault(this string value, DateTime defaultValue)
    {
        return DateTime.TryParseExact(value, new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" }, CultureInfoHelper.CultureInfoEN, DateTimeStyles.None, out var date) ? date : defaultValue;
    }
}
