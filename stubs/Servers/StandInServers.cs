// Stand-in servers for the outside HTTP services the program calls, in one ASP.NET Core app with
// one route prefix per server. Each keeps what it is sent and answers from that; the records a
// server must already hold are loaded at start from the JSON file named by the "Records" setting.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIns;

public static class StandInServers
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var records = JsonNode.Parse(File.ReadAllText(builder.Configuration["Records"] ?? "records.json"))!.AsObject();
        builder.Services.AddSingleton(new ToneServer(Section<ToneServer.Records>(records, "tone")));
        builder.Services.AddSingleton(new SmsMktServer(Section<SmsMktServer.Records>(records, "smsmkt")));
        builder.Services.AddSingleton(new WelsatixServer(Section<WelsatixServer.Records>(records, "welsatix")));
        builder.Services.AddSingleton(new CrmServer(Section<CrmServer.Records>(records, "crm")));
        builder.Services.AddSingleton(new PortalServer(Section<PortalServer.Records>(records, "portal")));
        builder.Services.AddSingleton(new SolrabexServer(Section<SolrabexServer.Records>(records, "solrabex")));
        builder.Services.AddSingleton(new ShortenServer(Section<ShortenServer.Records>(records, "shorten")));
        builder.Services.AddSingleton(new R2Server(Section<R2Server.Records>(records, "r2")));
        builder.Services.AddSingleton(new LineServer(Section<LineServer.Records>(records, "line")));
        builder.Services.AddSingleton(new HooksServer());
        builder.Services.AddSingleton(new RdServer());

        var app = builder.Build();
        app.Services.GetRequiredService<ToneServer>().Map(app.MapGroup("/tone"));
        app.Services.GetRequiredService<SmsMktServer>().Map(app.MapGroup("/smsmkt"));
        app.Services.GetRequiredService<WelsatixServer>().Map(app.MapGroup("/welsatix"));
        app.Services.GetRequiredService<CrmServer>().Map(app.MapGroup("/crm"));
        app.Services.GetRequiredService<PortalServer>().Map(app.MapGroup("/portal"));
        app.Services.GetRequiredService<SolrabexServer>().Map(app.MapGroup("/solrabex"));
        app.Services.GetRequiredService<ShortenServer>().Map(app.MapGroup("/shorten"));
        app.Services.GetRequiredService<R2Server>().Map(app.MapGroup("/r2"));
        app.Services.GetRequiredService<LineServer>().Map(app.MapGroup("/line"));
        app.Services.GetRequiredService<HooksServer>().Map(app.MapGroup("/hooks"));
        app.Services.GetRequiredService<RdServer>().Map(app.MapGroup("/rd"));
        return app;
    }

    private static T Section<T>(JsonObject records, string name) where T : new()
    {
        return records[name] is JsonNode section ? section.Deserialize<T>(Json)! : new T();
    }
}
