/*
 * Status of a queued job, plus the path of its file.
 */
namespace GALREVAN.Framework.Hangfire;

public class JobResponse
{
    public string JobId { get; set; }
    public string Message { get; set; }
    public string FilePath { get; set; }
    public string State { get; set; }
}
