// Stand-in servers for the outside HTTP services the program calls, one route prefix each.
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
