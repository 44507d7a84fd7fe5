/*
 * Serves import, export and decrypt endpoints for rights data in JSON, scoped to one application.
 * Import and export queue work on IRightImportExportService through Hangfire and answer at once
 * with a job id. Clients follow up through GetJobInfo. For export jobs, GetJobInfo recovers the
 * file name from the job's stored arguments, so it depends on the argument order used when the
 * export is queued. Decrypt saves the upload and awaits the service within the request itself.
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
[Route("v{api-version:apiVersion}/rights")]
[Route("api/v{api-version:apiVersion}/rights")]
[ApiController]
public class RightsImportExportController : JobBaseController
{
    private readonly IHostEnvironment _hostEnvironment;

    /// <summary>
    /// Leading part of every export file name, before the date.
    /// </summary>
    private readonly string ObjectName = "rights";
    private readonly IRightImportExportService _rightImportExportService;

    public RightsImportExportController(IHostEnvironment hostEnvironment,
        IRightImportExportService rightImportExportService,
        IHttpRequestHelper httpRequestHelper, ILogger<RightsImportExportController> logger) : base(hostEnvironment,
        httpRequestHelper, logger)
    {
        _hostEnvironment = hostEnvironment;
        _rightImportExportService = rightImportExportService;
    }

    [HttpPost("import-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ImportRightJson(
        [FromForm] RightJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            // Falls back to the user's application id when the request carries none.
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            
            var response = BuildJobResponseImport(appId, "ImportJsonRights", model.File);
            // The expression's argument values are captured when the job is queued, so the path
            // from BuildJobResponseImport is fixed here. The import itself runs later on a
            // Hangfire worker.
            var jobId = BackgroundJob.Enqueue(() => _rightImportExportService.ImportJsonRights(appId, response.FilePath));
            // Set after Enqueue returns; the response is what tells the client which id to poll.
            response.JobId = jobId;
            response.Message = "Process queued.";

            return response;
        });
        return result;
    }

    [HttpPost("export-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ExportRightJson([FromQuery] bool force, [FromBody] RightQueryModel queryModel
    )
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);

            // Local date in yyyyMMdd, e.g. "rights_20240131.json"; GetJobInfo reads this
            // name back from the queued job.
            var date = DateTime.Now.ToString("yyyyMMdd");
            var fileName = $"{ObjectName}_{date}.json";
            // The force flag only reaches the response builder; the job itself never sees it.
            var response = BuildJobResponseExport(appId, "ExportJsonRights", fileName, force);
            // GetJobInfo relies on fileName being argument index 2 here. The query model is stored
            // with the job and applied when the job runs.
            var jobId = BackgroundJob.Enqueue(() =>
                _rightImportExportService.ExportJsonRights(appId, response.FilePath, fileName, queryModel));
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
            // Only the exact lowercase "export" triggers the lookup; other values leave the name
            // empty.
            if (actionName == "export")
            {
                // The name the export job was queued with, its fileName argument, so a check made
                // on a later day still names the file the job wrote.
                using var connection = JobStorage.Current.GetConnection();
                // A missing job gives null data and a null name. An import job's two arguments
                // have no index 2, so the result is null as well.
                fileName = connection.GetJobData(id)?.Job.Args.ElementAtOrDefault(2) as string;
            }

            return BuildJobResponse(appId, id, fileName);
        });
        return result;
    }
    
    [HttpPost("decrypt-json")]
    [ProducesResponseType(typeof(ResponseList<RightModel>), 200)]
    public async Task<IActionResult> DecryptRightJson([FromForm] RightJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            // Saves the file with the "decrypt" argument and hands the path straight to the
            // service in this request, without a job.
            var path = SaveFileToDirectory(appId, model.File, "decrypt");
            return await _rightImportExportService.DecryptJsonRights(path);
        });
        return result;
    }

}
