var builder = WebApplication.CreateBuilder(args);

var app = builder.Build();

// The root route only returns a fixed text and touches no import or export service.
app.MapGet("/", () => "Hello World!");

app.Run();
