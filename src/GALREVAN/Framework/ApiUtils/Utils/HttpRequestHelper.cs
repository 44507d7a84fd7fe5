namespace GALREVAN.Framework.ApiUtils.Utils;

public class HttpRequestHelper : IHttpRequestHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HttpRequestHelper(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    // The sign-in gateway in front of this API sets this header for the signed-in caller.
    public Guid? GetCallerApplicationId() =>
        Guid.TryParse(_httpContextAccessor.HttpContext.Request.Headers["X-Application-Id"], out var id) ? id : null;

    // An id that is given but not valid throws, so the job never runs against another application.
    public Guid? GetQueryApplicationId()
    {
        string value = _httpContextAccessor.HttpContext.Request.Query["applicationId"];
        return string.IsNullOrEmpty(value) ? null : Guid.Parse(value);
    }
}
