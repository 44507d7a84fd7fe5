/*
 * A navigation item, whose fields and query filter come from the base classes.
 */
namespace GALREVAN.Identity.Models.Models;

public class NavigationModel : ItemModel
{
}

public class NavigationQueryModel : ItemQueryModel
{
}
