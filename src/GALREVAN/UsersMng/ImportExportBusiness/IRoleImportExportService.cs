/*
 * Imports, exports and decrypts an application's roles as encrypted JSON files, and on export
 * filePath is the folder for fileName.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public interface IRoleImportExportService
{
    Task ImportJsonRoles(Guid appId, string filePath);

    Task ExportJsonRoles(Guid appId, string filePath, string fileName, RoleQueryModel query);

    Task<ResponseList<RoleModel>> DecryptJsonRoles(string filePath);
}
