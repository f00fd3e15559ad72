using System.Text.RegularExpressions;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Helpers;

public static class StringFormatHelper
{
    /// <summary>
    /// Fills the placeholders of a file name format from the job task detail. {{Name}} is
    /// pdfDocName, or by default the stored PDF name "{DocumentType}_{DocumentNo}"; {{Property}}
    /// is that property of the detail, dates written with dateFormat (default yyyyMMdd). An
    /// unknown placeholder is left as it is. With safeFileName, characters that a file name
    /// cannot hold become '_'.
    /// </summary>
    public static string FormatFileName(string format, JobTaskDetail taskDetail, string pdfDocName = null, string dateFormat = null, bool safeFileName = false)
    {
        var fileName = Regex.Replace(format, @"\{\{(\w+)\}\}", match =>
        {
            var name = match.Groups[1].Value;
            if (name == "Name")
            {
                return pdfDocName ?? $"{taskDetail.DocumentType}_{taskDetail.DocumentNo}";
            }

            var property = typeof(JobTaskDetail).GetProperty(name);
            if (property == null)
            {
                return match.Value;
            }

            var value = property.GetValue(taskDetail);
            return value is DateTime date ? date.ToString(dateFormat ?? "yyyyMMdd") : value?.ToString() ?? string.Empty;
        });

        if (safeFileName)
        {
            fileName = string.Concat(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        return fileName;
    }
}
