/*
 * A role item, whose fields and query filter come from the base classes.
 */
namespace GALREVAN.Identity.Models.Models;

public class RoleModel : ItemModel
{
}

public class RoleQueryModel : ItemQueryModel
{
}
