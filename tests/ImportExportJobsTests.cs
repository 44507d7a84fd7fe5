/*
 * Integration tests that run the whole app in memory and drive the job endpoints over HTTP for
 * navigations, roles and rights. Items are seeded and read back through ImportExportDbContext in
 * fresh scopes, and each queued job is polled until Hangfire reports it Succeeded. Every test uses
 * new application ids, so the shared database and file folders keep each test's data apart.
 */
using System.Net;
using System.Net.Http.Json;
using Hangfire;
using Hangfire.States;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Identity.Models.Models;
using GALREVAN.UsersMng.ImportExportBusiness;

namespace GALREVAN.UsersMng.ImportExportApis.Tests;

// One running app for every test: Hangfire's JobStorage.Current is static.
public class ImportExportJobsTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;

    public ImportExportJobsTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Root_SaysHello()
    {
        Assert.Equal("Hello World!", await _factory.CreateClient().GetStringAsync("/"));
    }

    [Theory]
    [InlineData("v1.0/navigations", typeof(NavigationModel))]
    [InlineData("api/v1.0/roles", typeof(RoleModel))]
    [InlineData("v1.0/rights", typeof(RightModel))]
    public async Task ExportDecryptImport_CopiesTheMatchingItemsToAnotherApplication(string route, Type modelType)
    {
        // appB starts with home under another Name, so the import must update that item as well as
        // add C2.
        var appA = Guid.NewGuid();
        var appB = Guid.NewGuid();
        Store(modelType, appA, ("home", "Start"), ("C2", "Reports"), ("C3", "Settings"));
        Store(modelType, appB, ("home", "Old"));
        // Every request in this test is sent as appA, and appB is reached only through the
        // applicationId query.
        var client = Client(appA);

        // "o" is in the Code of home and the Name of Reports, in neither of C3's.
        var export = await Job(await client.PostAsJsonAsync($"{route}/export-json", new { Keyword = "o" }));
        // FilePath is reported only once the export has finished and its file exists.
        var exported = await WaitUntilSucceeded(client, $"{route}/jobs/export/{export.JobId}");
        Assert.NotNull(exported.FilePath);

        var decrypted = await client.PostAsync($"{route}/decrypt-json", FileContent(exported.FilePath));
        // The reply is read as navigations for every route, since all three models carry the same
        // fields.
        var items = (await decrypted.Content.ReadFromJsonAsync<ResponseList<NavigationModel>>()).Data;
        // C3 is left out by the keyword, and the items come in Code order.
        Assert.Equal(["C2:Reports", "home:Start"], items.Select(item => $"{item.Code}:{item.Name}"));

        // Caller appA imports into appB by naming it in the query.
        var import = await Job(await client.PostAsync($"{route}/import-json?applicationId={appB}", FileContent(exported.FilePath)));
        await WaitUntilSucceeded(client, $"{route}/jobs/import/{import.JobId}?applicationId={appB}");
        // home takes the Name Start, C2 is added, and appB gains nothing else, so the file held
        // exactly these two items.
        Assert.Equal(["C2:Reports", "home:Start"], Stored(modelType, appB));

        var again = await client.PostAsJsonAsync($"{route}/export-json", new { Keyword = "" });
        // The first export's file is still in the folder, so an export without force is refused
        // before any job is queued.
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        // force=true deletes that file and queues the export.
        var forced = await Job(await client.PostAsJsonAsync($"{route}/export-json?force=true", new { Keyword = "" }));
        Assert.NotNull(forced.JobId);
    }

    [Theory]
    [InlineData("v1.0/navigations", typeof(INavigationImportExportService), "navigations")]
    [InlineData("api/v1.0/roles", typeof(IRoleImportExportService), "roles")]
    [InlineData("v1.0/rights", typeof(IRightImportExportService), "rights")]
    public async Task ExportStatus_NamesTheFileOfAnExportQueuedOnAnEarlierDay(string route, Type service, string objectName)
    {
        // Queued as export-json queued it on 1 January 2000; the status check runs today.
        var appId = Guid.NewGuid();
        // Exactly one method on each interface starts with ExportJson, and its name is also the
        // folder that BuildJobResponse searches.
        var method = service.GetMethods().Single(candidate => candidate.Name.StartsWith("ExportJson"));
        var folder = Path.Combine(_factory.Services.GetRequiredService<IHostEnvironment>().ContentRootPath,
            "Files", appId.ToString(), method.Name);
        var fileName = $"{objectName}_20000101.json";
        // The fourth parameter is the query model, and a default one has a null Keyword, so the
        // job exports every item of the new, empty application.
        var query = Activator.CreateInstance(method.GetParameters()[3].ParameterType);
        // The arguments follow the interface order: appId, folder, fileName, query.
        var jobId = _factory.Services.GetRequiredService<IBackgroundJobClient>()
            .Create(new Hangfire.Common.Job(service, method, appId, folder, fileName, query), new EnqueuedState());

        var status = await WaitUntilSucceeded(Client(appId), $"{route}/jobs/export/{jobId}");
        // The reported path is the one the job was queued with, the 2000 date included.
        Assert.Equal(Path.Combine(folder, fileName), status.FilePath);
    }

    [Fact]
    public async Task Requests_FailWithoutCallerFileExportOrKnownJob()
    {
        var anonymous = _factory.CreateClient();
        // With no X-Application-Id header the reply is 401, before the job id is looked at.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("v1.0/roles/jobs/import/1")).StatusCode);

        var client = Client(Guid.NewGuid());
        // A form without the File part is expected to be refused with 400.
        var noFile = await client.PostAsync("v1.0/roles/import-json", new MultipartFormDataContent { { new StringContent("x"), "Other" } });
        Assert.Equal(HttpStatusCode.BadRequest, noFile.StatusCode);

        var notExport = new MultipartFormDataContent { { new ByteArrayContent("[]"u8.ToArray()), "File", "plain.json" } };
        // Two bytes are fewer than the 16-byte IV that Read slices off, so reading this file
        // throws and the request fails with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("v1.0/rights/decrypt-json", notExport)).StatusCode);

        // Storage holds no job with this id, so BuildJobResponse throws and the reply is 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("v1.0/navigations/jobs/import/987654321")).StatusCode);
    }

    private HttpClient Client(Guid applicationId)
    {
        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Add("X-Application-Id", applicationId.ToString());
        return client;
    }

    private static async Task<JobResponse> Job(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ResponseObject<JobResponse>>()).Data;
    }

    private static async Task<JobResponse> WaitUntilSucceeded(HttpClient client, string url)
    {
        // Up to 100 polls 100 ms apart, about ten seconds in all before giving up.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            // Each poll must itself return 200, or the test fails at once.
            var job = await Job(await client.GetAsync(url));
            if (job.State == "Succeeded")
            {
                return job;
            }

            await Task.Delay(100);
        }

        throw new TimeoutException($"{url} did not succeed.");
    }

    private static MultipartFormDataContent FileContent(string path) =>
        new() { { new ByteArrayContent(File.ReadAllBytes(path)), "File", Path.GetFileName(path) } };

    private void Store(Type modelType, Guid applicationId, params (string Code, string Name)[] items)
    {
        using var scope = _factory.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ImportExportDbContext>();
        foreach (var (code, name) in items)
        {
            // modelType must be an ItemModel subclass with a public parameterless constructor.
            var item = (ItemModel)Activator.CreateInstance(modelType);
            item.Id = Guid.NewGuid();
            item.ApplicationId = applicationId;
            item.Code = code;
            item.Name = name;
            dbContext.Add(item);
        }

        // All seeded items are saved in one SaveChanges.
        dbContext.SaveChanges();
    }

    private List<string> Stored(Type modelType, Guid applicationId)
    {
        using var scope = _factory.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ImportExportDbContext>();
        // Type.EmptyTypes picks the parameterless Set<T>() overload, and IQueryable's covariance
        // allows the result to be read as IQueryable<ItemModel>.
        var items = (IQueryable<ItemModel>)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)
            .MakeGenericMethod(modelType).Invoke(dbContext, null);
        // Returns Code:Name pairs in Code order, the same form the export test compares.
        return items.Where(item => item.ApplicationId == applicationId).OrderBy(item => item.Code)
            .Select(item => $"{item.Code}:{item.Name}").ToList();
    }
}
