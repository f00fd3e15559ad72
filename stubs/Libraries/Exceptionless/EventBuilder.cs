// Stand-in for the Exceptionless client library: collects one event's message, tags and data, and
// Submit() writes it as one line to the console.
namespace Exceptionless;

public class EventBuilder
{
    private readonly string type;
    private readonly string level;
    private readonly string source;
    private string message;
    private readonly List<string> tags = new List<string>();
    private readonly List<string> data = new List<string>();

    public EventBuilder(string type, string level, string source, string message)
    {
        this.type = type;
        this.level = level;
        this.source = source;
        this.message = message;
    }

    public EventBuilder SetMessage(string message)
    {
        this.message = message;
        return this;
    }

    public EventBuilder AddObject(object data, string name = null)
    {
        this.data.Add($"{name ?? data?.GetType().Name}={data}");
        return this;
    }

    public EventBuilder SetProperty(string name, object value)
    {
        data.Add($"{name}={value}");
        return this;
    }

    public EventBuilder AddTags(params string[] tags)
    {
        this.tags.AddRange(tags);
        return this;
    }

    public void Submit()
    {
        // Writes one console line; the Exceptionless client instead queues the event for
        // submission to its server.
        Console.WriteLine($"[{type}:{level}] {source} {message} tags=[{string.Join(",", tags)}] {string.Join(" ", data)}".Replace(Environment.NewLine, " "));
    }
}
