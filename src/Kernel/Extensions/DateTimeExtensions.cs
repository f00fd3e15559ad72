using TKSLibrary;

namespace valdaRia.Domain.Core.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// The date part as "yyyy-MM-dd", the form the document file filter takes.
    /// </summary>
    public static string ToDefaultDateString(this DateTime value)
    {
        return value.ToString("yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);
    }
}
