/*
 * Exposes HTTP endpoints that import, export and decrypt navigation data as JSON for one
 * application. Import and export do no work inside the request: each builds a job response, queues
 * a call on INavigationImportExportService with Hangfire, and returns the job id at once. Clients
 * then poll GetJobInfo with that id. Export queues its file name as the third job argument, and
 * GetJobInfo reads it back from job storage, so the two methods share that argument order. Decrypt
 * instead runs in the request and returns the service's result directly.
 */
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Hangfire.Apis;
using GALREVAN.Identity.Models.Models;
using GALREVAN.UsersMng.ImportExportApis.Models;
using GALREVAN.UsersMng.ImportExportBusiness;

namespace GALREVAN.UsersMng.ImportExportApis.Controllers;

[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/navigations")]
[Route("api/v{api-version:apiVersion}/navigations")]
[ApiController]
public class NavigationsImportExportController : JobBaseController
{
    private readonly IHostEnvironment _hostEnvironment;
    /// <summary>
    /// Prefix of export file names, the part before the date.
    /// </summary>
    private readonly string ObjectName = "navigations";
    private readonly INavigationImportExportService _navigationImportExportService;

    public NavigationsImportExportController(IHostEnvironment hostEnvironment,
        INavigationImportExportService navigationImportExportService,
        IHttpRequestHelper httpRequestHelper, ILogger<NavigationsImportExportController> logger) : base(hostEnvironment,
        httpRequestHelper, logger)
    {
        _hostEnvironment = hostEnvironment;
        _navigationImportExportService = navigationImportExportService;
    }

    [HttpPost("import-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ImportNavigationJson(
        [FromForm] NavigationJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            // An application id given by the caller takes precedence; without one, the user's own
            // application id is used.
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            
            var response = BuildJobResponseImport(appId, "ImportJsonNavigations", model.File);
            // Hangfire stores the call together with its argument values, so response.FilePath is
            // read now. BuildJobResponseImport must have set it before this line. The job runs
            // later on a Hangfire worker, outside this request.
            var jobId = BackgroundJob.Enqueue(() => _navigationImportExportService.ImportJsonNavigations(appId, response.FilePath));
            // The id exists only after queuing, so it is not among the job's stored arguments;
            // callers pass it to GetJobInfo.
            response.JobId = jobId;
            response.Message = "Process queued.";

            return response;
        });
        return result;
    }

    [HttpPost("export-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ExportNavigationJson([FromQuery] bool force, [FromBody] NavigationQueryModel queryModel
    )
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);

            // Local date, so the name changes at local midnight, e.g. "navigations_20240131.json";
            // the status endpoint reads this same name back from the queued job.
            var date = DateTime.Now.ToString("yyyyMMdd");
            var fileName = $"{ObjectName}_{date}.json";
            // force goes only to the response builder; the queued job receives the path and name,
            // not the flag.
            var response = BuildJobResponseExport(appId, "ExportJsonNavigations", fileName, force);
            // fileName must stay the third argument, index 2, because GetJobInfo reads Args at
            // that index. queryModel is stored with the job, so the filter applied is the one sent
            // in this request.
            var jobId = BackgroundJob.Enqueue(() =>
                _navigationImportExportService.ExportJsonNavigations(appId, response.FilePath, fileName, queryModel));
            response.JobId = jobId;
            response.Message = "Process queued.";

            return response;
        });
        return result;
    }
    
    [HttpGet("jobs/{actionName}/{id}")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> GetJobInfo(string actionName, string id)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            var fileName = string.Empty;
            // The comparison is exact and case-sensitive; any other actionName, such as "import",
            // keeps the empty name.
            if (actionName == "export")
            {
                // The name the export job was queued with, its fileName argument, so a check made
                // on a later day still names the file the job wrote.
                using var connection = JobStorage.Current.GetConnection();
                // An unknown id gives null job data and so a null name. An import job has only two
                // arguments, so index 2 also yields null.
                fileName = connection.GetJobData(id)?.Job.Args.ElementAtOrDefault(2) as string;
            }

            return BuildJobResponse(appId, id, fileName);
        });
        return result;
    }
    
    [HttpPost("decrypt-json")]
    [ProducesResponseType(typeof(ResponseList<NavigationModel>), 200)]
    public async Task<IActionResult> DecryptNavigationJson([FromForm] NavigationJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            // The upload is saved with "decrypt" passed to SaveFileToDirectory. The returned path
            // goes straight to the service, and no job is queued.
            var path = SaveFileToDirectory(appId, model.File, "decrypt");
            return await _navigationImportExportService.DecryptJsonNavigations(path);
        });
        return result;
    }

}
