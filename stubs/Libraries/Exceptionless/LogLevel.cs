// Stand-in for the Exceptionless client library: the log levels the program uses.
namespace Exceptionless.Logging;

public class LogLevel
{
    public static readonly LogLevel Info = new LogLevel("Info");
    public static readonly LogLevel Warn = new LogLevel("Warn");
    public static readonly LogLevel Error = new LogLevel("Error");

    private readonly string name;

    private LogLevel(string name)
    {
        this.name = name;
    }

    public override string ToString()
    {
        return name;
    }
}
