namespace GALREVAN.Identity.Models.Models;

/// <summary>
/// What navigations, roles and rights share: one item of an application, known by its Code.
/// </summary>
public abstract class ItemModel
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}

public abstract class ItemQueryModel
{
    /// <summary>
    /// Matched against Code and Name; empty matches every item.
    /// </summary>
    public string Keyword { get; set; }
}
