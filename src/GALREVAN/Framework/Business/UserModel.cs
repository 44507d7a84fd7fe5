namespace GALREVAN.Framework.Business;

/// <summary>
/// The caller of a request, as ExecuteFunction hands it to the actions.
/// </summary>
public class UserModel
{
    public Guid ApplicationId { get; set; }
}
