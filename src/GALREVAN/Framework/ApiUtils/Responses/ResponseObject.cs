/*
 * Reply body that carries a single value in Data.
 */
namespace GALREVAN.Framework.ApiUtils.Responses;

public class ResponseObject<T> : ResponseBase
{
    public T Data { get; set; }
}
