/*
 * Gives job controllers one request pipeline and the file handling that surrounds Hangfire jobs.
 * ExecuteFunction reads the caller's application id from the request and refuses the request with
 * 401 when it is absent. Otherwise it runs the action with that caller and the optional
 * application id from the query, returns the result as 200, and turns any exception into a logged
 * 400 that carries the exception's message. Import actions save the upload under the
 * per-application folder, and export actions first check that folder for an earlier file of the
 * same name. BuildJobResponse later reads the job's state from Hangfire storage and looks for the
 * written file in the folder named after the job's method.
 */
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;

namespace GALREVAN.Framework.Hangfire.Apis;

/// <summary>
/// Base of the controllers that queue Hangfire jobs over files kept under
/// "{content root}/Files/{application id}/{folder}".
/// </summary>
public abstract class JobBaseController : ControllerBase
{
    private readonly IHostEnvironment _hostEnvironment;
    private readonly IHttpRequestHelper _httpRequestHelper;
    private readonly ILogger _logger;

    protected JobBaseController(IHostEnvironment hostEnvironment, IHttpRequestHelper httpRequestHelper, ILogger logger)
    {
        _hostEnvironment = hostEnvironment;
        _httpRequestHelper = httpRequestHelper;
        _logger = logger;
    }

    /// <summary>
    /// T is the action's result type, and every reply body, including the 401 and 400 ones, is
    /// shaped as ResponseObject&lt;T&gt; unless the action itself returns a ResponseBase.
    /// </summary>
    protected async Task<IActionResult> ExecuteFunction<T>(Func<UserModel, Guid?, Task<T>> function)
    {
        var callerApplicationId = _httpRequestHelper.GetCallerApplicationId();
        // This check runs before the action, so no job is queued and no file is saved for an
        // unidentified caller.
        if (callerApplicationId == null)
        {
            return Unauthorized(new ResponseObject<T> { Message = "The X-Application-Id header is missing or not a valid id." });
        }

        try
        {
            var user = new UserModel { ApplicationId = callerApplicationId.Value };
            // The query id is read inside the try, so a malformed applicationId throws from
            // Guid.Parse and comes back as 400, not as an unhandled error.
            var result = await function(user, _httpRequestHelper.GetQueryApplicationId());
            // An action that already returns a ResponseList or ResponseObject is sent as it is,
            // and any other result, such as a JobResponse, becomes the Data of a new
            // ResponseObject<T>.
            return Ok(result is ResponseBase ? result : new ResponseObject<T> { Data = result });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "The request failed.");
            // Every failure maps to 400, from an unknown job to an export file that already
            // exists, and the message is the exception's own text.
            return BadRequest(new ResponseObject<T> { Message = exception.Message });
        }
    }

    /// <summary>
    /// Returns the full path of the written file, which BuildJobResponseImport reports as FilePath.
    /// </summary>
    protected string SaveFileToDirectory(Guid appId, IFormFile file, string folder)
    {
        var directory = FilesDirectory(appId, folder);
        // Creates the folder and any missing parents, and does nothing when the folder already
        // exists.
        Directory.CreateDirectory(directory);
        // Only the name part, so an upload cannot name a place outside its folder.
        var path = Path.Combine(directory, Path.GetFileName(file.FileName));
        // File.Create replaces a file of the same name, so a second upload with that name
        // overwrites the first.
        using var stream = System.IO.File.Create(path);
        file.CopyTo(stream);
        return path;
    }

    /// <summary>
    /// The upload lands in Files/{appId}/{actionName}.
    /// </summary>
    protected JobResponse BuildJobResponseImport(Guid appId, string actionName, IFormFile file) =>
        new() { FilePath = SaveFileToDirectory(appId, file, actionName) };

    /// <summary>
    /// FilePath is the folder the job writes fileName into.
    /// </summary>
    protected JobResponse BuildJobResponseExport(Guid appId, string actionName, string fileName, bool force)
    {
        // For example, actionName ExportJsonRoles and fileName roles_20000101.json check {content
        // root}/Files/{appId}/ExportJsonRoles/roles_20000101.json.
        var directory = FilesDirectory(appId, actionName);
        var path = Path.Combine(directory, fileName);
        if (System.IO.File.Exists(path))
        {
            if (!force)
            {
                // This throws before any job is queued when the caller has not asked to replace
                // the file, and inside ExecuteFunction it becomes a 400.
                throw new InvalidOperationException($"{fileName} already exists; pass force=true to replace it.");
            }

            // The old file is deleted now, so a status check cannot report it as the result of the
            // new export before the job writes its own file.
            System.IO.File.Delete(path);
        }

        // Here FilePath is the folder, not the file, and the export service joins it with fileName
        // itself.
        return new JobResponse { FilePath = directory };
    }

    protected JobResponse BuildJobResponse(Guid appId, string jobId, string fileName)
    {
        // This reads Hangfire's static JobStorage.Current, so storage must be configured before
        // the call.
        using var connection = JobStorage.Current.GetConnection();
        // A job id unknown to storage throws, and ExecuteFunction turns that into 400.
        var jobData = connection.GetJobData(jobId) ?? throw new ArgumentException($"Job {jobId} was not found.");
        var state = connection.GetStateData(jobId);
        // State and Message stay null when storage holds no state for the job, and Message is the
        // reason recorded with the state.
        var response = new JobResponse { JobId = jobId, State = state?.Name, Message = state?.Reason };
        if (!string.IsNullOrEmpty(fileName))
        {
            // An export job writes into the folder named after its method, the actionName it was queued with.
            var path = Path.Combine(FilesDirectory(appId, jobData.Job.Method.Name), fileName);
            // FilePath is set only once the file exists, so it stays null until the export has
            // written it.
            if (System.IO.File.Exists(path))
            {
                response.FilePath = path;
            }
        }

        return response;
    }

    /// <summary>
    /// appId's default string form keeps this folder name to hex digits and hyphens.
    /// </summary>
    private string FilesDirectory(Guid appId, string folder) =>
        Path.Combine(_hostEnvironment.ContentRootPath, "Files", appId.ToString(), folder);
}
