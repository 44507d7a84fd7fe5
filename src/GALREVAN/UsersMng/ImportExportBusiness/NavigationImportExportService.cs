/*
 * Binds the shared import, export and decrypt logic to navigations behind the interface the jobs
 * are queued with. Export joins the folder and file name into the path it writes, so when that
 * folder was built from the method name, the file lands where BuildJobResponse later looks for it.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public class NavigationImportExportService : ImportExportService<NavigationModel>, INavigationImportExportService
{
    public NavigationImportExportService(ImportExportDbContext dbContext, EncryptedJsonFile encryptedJsonFile)
        : base(dbContext, encryptedJsonFile)
    {
    }

    public Task ImportJsonNavigations(Guid appId, string filePath) => Import(appId, filePath);

    public Task ExportJsonNavigations(Guid appId, string filePath, string fileName, NavigationQueryModel query) =>
        Export(appId, Path.Combine(filePath, fileName), query);

    public Task<ResponseList<NavigationModel>> DecryptJsonNavigations(string filePath) => Decrypt(filePath);
}
