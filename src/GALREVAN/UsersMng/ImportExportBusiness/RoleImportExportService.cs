/*
 * Binds the shared import, export and decrypt logic to roles behind the interface the jobs are
 * queued with. Export joins the folder and file name into the path it writes, so a folder built
 * from the method name puts the file where BuildJobResponse looks.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public class RoleImportExportService : ImportExportService<RoleModel>, IRoleImportExportService
{
    public RoleImportExportService(ImportExportDbContext dbContext, EncryptedJsonFile encryptedJsonFile)
        : base(dbContext, encryptedJsonFile)
    {
    }

    public Task ImportJsonRoles(Guid appId, string filePath) => Import(appId, filePath);

    public Task ExportJsonRoles(Guid appId, string filePath, string fileName, RoleQueryModel query) =>
        Export(appId, Path.Combine(filePath, fileName), query);

    public Task<ResponseList<RoleModel>> DecryptJsonRoles(string filePath) => Decrypt(filePath);
}
