namespace GALREVAN.Framework.ApiUtils.Utils;

public interface IHttpRequestHelper
{
    /// <summary>
    /// The caller's application id, or null when it is missing or not a valid id.
    /// </summary>
    Guid? GetCallerApplicationId();

    /// <summary>
    /// The optional application id the caller names explicitly, or null when none is given.
    /// </summary>
    Guid? GetQueryApplicationId();
}
