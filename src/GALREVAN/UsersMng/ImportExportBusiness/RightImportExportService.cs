/*
 * Binds the shared import, export and decrypt logic to rights behind the interface the jobs are
 * queued with. Export joins the folder and file name into the path it writes, so a folder built
 * from the method name puts the file where BuildJobResponse looks.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public class RightImportExportService : ImportExportService<RightModel>, IRightImportExportService
{
    public RightImportExportService(ImportExportDbContext dbContext, EncryptedJsonFile encryptedJsonFile)
        : base(dbContext, encryptedJsonFile)
    {
    }

    public Task ImportJsonRights(Guid appId, string filePath) => Import(appId, filePath);

    public Task ExportJsonRights(Guid appId, string filePath, string fileName, RightQueryModel query) =>
        Export(appId, Path.Combine(filePath, fileName), query);

    public Task<ResponseList<RightModel>> DecryptJsonRights(string filePath) => Decrypt(filePath);
}
