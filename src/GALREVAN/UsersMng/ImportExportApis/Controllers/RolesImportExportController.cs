/*
 * Provides JSON import, export and decrypt endpoints for roles of one application. Import and
 * export are queued as Hangfire calls on IRoleImportExportService, and the response returns the
 * job id right away. GetJobInfo then reports on the job by id. For exports, GetJobInfo reads the
 * file name from the third stored job argument, matching the order in which ExportJsonRoles is
 * queued. Decrypt is handled inline and returns the decoded roles.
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
[Route("v{api-version:apiVersion}/roles")]
[Route("api/v{api-version:apiVersion}/roles")]
[ApiController]
public class RolesImportExportController : JobBaseController
{
    private readonly IHostEnvironment _hostEnvironment;

    /// <summary>
    /// Prefix joined with the date to form export file names.
    /// </summary>
    private readonly string ObjectName = "roles";
    private readonly IRoleImportExportService _roleImportExportService;

    public RolesImportExportController(IHostEnvironment hostEnvironment,
        IRoleImportExportService roleImportExportService,
        IHttpRequestHelper httpRequestHelper, ILogger<RolesImportExportController> logger) : base(hostEnvironment,
        httpRequestHelper, logger)
    {
        _hostEnvironment = hostEnvironment;
        _roleImportExportService = roleImportExportService;
    }

    [HttpPost("import-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ImportRoleJson(
        [FromForm] RoleJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            // Uses the caller's application id if present, otherwise the user's.
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            
            var response = BuildJobResponseImport(appId, "ImportJsonRoles", model.File);
            // Hangfire serializes the argument values at this point, so response.FilePath must
            // already be set. The work runs later, outside the request.
            var jobId = BackgroundJob.Enqueue(() => _roleImportExportService.ImportJsonRoles(appId, response.FilePath));
            // Known only after queuing; it is returned so the client can poll GetJobInfo.
            response.JobId = jobId;
            response.Message = "Process queued.";

            return response;
        });
        return result;
    }

    [HttpPost("export-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), 200)]
    public async Task<IActionResult> ExportRoleJson([FromQuery] bool force, [FromBody] RoleQueryModel queryModel)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);

            // Local date, e.g. "roles_20240131.json"; GetJobInfo reads this name back
            // from the queued job.
            var date = DateTime.Now.ToString("yyyyMMdd");
            var fileName = $"{ObjectName}_{date}.json";
            // force is consumed by the response builder alone and is not part of the queued call.
            var response = BuildJobResponseExport(appId, "ExportJsonRoles", fileName, force);
            // The argument order is relied on: GetJobInfo takes index 2 as the file name.
            // queryModel travels with the job and is applied when it runs.
            var jobId = BackgroundJob.Enqueue(() =>
                _roleImportExportService.ExportJsonRoles(appId, response.FilePath, fileName, queryModel));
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
            // Case-sensitive match; "Export" or "import" skip the lookup and keep an empty name.
            if (actionName == "export")
            {
                // The name the export job was queued with, its fileName argument, so a check made
                // on a later day still names the file the job wrote.
                using var connection = JobStorage.Current.GetConnection();
                // An id with no stored job yields a null name. So does an import job, whose two
                // arguments stop before index 2.
                fileName = connection.GetJobData(id)?.Job.Args.ElementAtOrDefault(2) as string;
            }

            return BuildJobResponse(appId, id, fileName);
        });
        return result;
    }
    
    [HttpPost("decrypt-json")]
    [ProducesResponseType(typeof(ResponseList<RoleModel>), 200)]
    public async Task<IActionResult> DecryptRoleJson([FromForm] RoleJsonImportRequestModel model)
    {
        var result = await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId.GetValueOrDefault(user.ApplicationId);
            // The saved file's path goes directly to the service, and the decoded roles are
            // returned in this same request.
            var path = SaveFileToDirectory(appId, model.File, "decrypt");
            return await _roleImportExportService.DecryptJsonRoles(path);
        });
        return result;
    }

}
