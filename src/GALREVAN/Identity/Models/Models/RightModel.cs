/*
 * A right item, whose fields and query filter come from the base classes.
 */
namespace GALREVAN.Identity.Models.Models;

public class RightModel : ItemModel
{
}

public class RightQueryModel : ItemQueryModel
{
}
