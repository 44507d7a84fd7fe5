namespace GALREVAN.Framework.ApiUtils.Responses;

/// <summary>
/// Common base of the reply bodies, so ExecuteFunction can tell a finished reply from a plain
/// result and never wraps one reply in another.
/// </summary>
public abstract class ResponseBase
{
    public string Message { get; set; }
}
