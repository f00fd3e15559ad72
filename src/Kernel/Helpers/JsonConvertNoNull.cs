/*
 * Serializes objects with Newtonsoft.Json, either to a string in the caller's formatting or to a
 * UTF-8 application/json StringContent for an HTTP body; both paths share one static settings
 * object.
 */
using System.Text;
using Newtonsoft.Json;

namespace valdaRia.Domain.Core.Helpers;

/// <summary>
/// Newtonsoft serialization that leaves null values out of the JSON.
/// </summary>
public static class JsonConvertNoNull
{
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore
    };

    public static StringContent ToJsonStringContent(object value)
    {
        // Fixed to Formatting.None, so request bodies carry no indentation or line breaks.
        return new StringContent(SerializeObject(value, Formatting.None), Encoding.UTF8, "application/json");
    }

    public static string SerializeObject(object value, Formatting formatting)
    {
        return JsonConvert.SerializeObject(value, formatting, Settings);
    }
}
