/*
 * Imports, exports and decrypts an application's rights as encrypted JSON files, and on export
 * filePath is the folder for fileName.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public interface IRightImportExportService
{
    Task ImportJsonRights(Guid appId, string filePath);

    Task ExportJsonRights(Guid appId, string filePath, string fileName, RightQueryModel query);

    Task<ResponseList<RightModel>> DecryptJsonRights(string filePath);
}
