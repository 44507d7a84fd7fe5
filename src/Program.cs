/*
 * Registers controllers with versioning, Hangfire and the import/export services. It then creates
 * the SQLite database if absent and serves the HTTP endpoints and jobs in one process.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.UsersMng.ImportExportBusiness;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddApiVersioning();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<IHttpRequestHelper, HttpRequestHelper>();
// In-memory storage keeps queued jobs and their arguments only in process memory, so after a
// restart, GetJobInfo finds no job data.
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
builder.Services.AddHangfireServer();
builder.Services.AddDbContext<ImportExportDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("ImportExport")));
builder.Services.AddSingleton<EncryptedJsonFile>();
// Jobs are enqueued on these interfaces, so Hangfire's activator resolves them here too.
builder.Services.AddScoped<INavigationImportExportService, NavigationImportExportService>();
builder.Services.AddScoped<IRoleImportExportService, RoleImportExportService>();
builder.Services.AddScoped<IRightImportExportService, RightImportExportService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // The DbContext is registered as scoped, so it is resolved inside a scope. EnsureCreated
    // builds the schema only when the database does not yet exist.
    scope.ServiceProvider.GetRequiredService<ImportExportDbContext>().Database.EnsureCreated();
}

app.MapGet("/", () => "Hello World!");
app.MapControllers();

app.Run();
