/*
 * EF Core context holding the navigations, roles and rights that the import and export services
 * read and write through Set<TModel>().
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public class ImportExportDbContext : DbContext
{
    public ImportExportDbContext(DbContextOptions<ImportExportDbContext> options) : base(options)
    {
    }

    public DbSet<NavigationModel> Navigations { get; set; }
    public DbSet<RoleModel> Roles { get; set; }
    public DbSet<RightModel> Rights { get; set; }
}
