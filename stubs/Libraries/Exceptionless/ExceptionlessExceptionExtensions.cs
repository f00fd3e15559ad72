// Stand-in for the Exceptionless client library: an exception becomes an error event.
namespace Exceptionless;

public static class ExceptionlessExceptionExtensions
{
    public static EventBuilder ToExceptionless(this Exception exception)
    {
        return new EventBuilder("error", "Error", exception.GetType().FullName, exception.Message);
    }
}
