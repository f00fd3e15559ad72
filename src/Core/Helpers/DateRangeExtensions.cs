using TKSLibrary;

namespace valdaRia.Core.Domain.Helpers;

public static class DateRangeExtensions
{
    /// <summary>
    /// Accepts "yyyy", "yyyy-MM" or "yyyy-MM-dd" and gives the inclusive range of that year, month
    /// or day, ending one second before the next one. Any other form throws FormatException.
    /// </summary>
    public static void ToDateRange(this string date, out DateTime dateStart, out DateTime dateEnd)
    {
        var strings = date.Split('-');
        if (strings.Length == 1)
        {
            dateStart = new DateTime(int.Parse(strings[0]), 1, 1);
            dateEnd = dateStart.AddYears(1).AddSeconds(-1);
        }
        else if (strings.Length == 2)
        {
            dateStart = new DateTime(int.Parse(strings[0]), int.Parse(strings[1]), 1);
            dateEnd = dateStart.AddMonths(1).AddSeconds(-1);
        }
        else
        {
            dateStart = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);
            dateEnd = dateStart.AddDays(1).AddSeconds(-1);
        }
    }
}
