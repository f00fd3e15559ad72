// Stand-in for the shared TKSLibrary utility library, which no package registry here serves: the
// fixed English culture the program formats and parses dates with.
using System.Globalization;

namespace TKSLibrary;

public static class CultureInfoHelper
{
    public static CultureInfo CultureInfoEN { get; } = CultureInfo.GetCultureInfo("en-US");
}
