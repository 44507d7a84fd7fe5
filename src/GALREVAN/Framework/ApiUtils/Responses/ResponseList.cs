/*
 * Reply body that carries a list of items in Data.
 */
namespace GALREVAN.Framework.ApiUtils.Responses;

public class ResponseList<T> : ResponseBase
{
    public List<T> Data { get; set; }
}
