// Stand-in for the Exceptionless client library, which no package registry here serves. Only the
// members the program calls are here: each call builds an EventBuilder, and Submit() writes the
// collected event to the console instead of sending it to an Exceptionless server.
using Exceptionless.Logging;

namespace Exceptionless;

public class ExceptionlessClient
{
    public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

    public EventBuilder CreateLog(string message)
    {
        return CreateLog(null, message, LogLevel.Info);
    }

    public EventBuilder CreateLog(string message, LogLevel level)
    {
        return CreateLog(null, message, level);
    }

    public EventBuilder CreateLog(string source, string message, LogLevel level)
    {
        return new EventBuilder("log", level.ToString(), source, message);
    }

    public EventBuilder CreateFeatureUsage(string feature)
    {
        return new EventBuilder("usage", LogLevel.Info.ToString(), null, feature);
    }
}
