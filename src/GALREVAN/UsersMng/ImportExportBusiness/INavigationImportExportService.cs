/*
 * Imports, exports and decrypts an application's navigations as encrypted JSON files, and on
 * export filePath is the folder that fileName is written into.
 */
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

public interface INavigationImportExportService
{
    Task ImportJsonNavigations(Guid appId, string filePath);

    Task ExportJsonNavigations(Guid appId, string filePath, string fileName, NavigationQueryModel query);

    Task<ResponseList<NavigationModel>> DecryptJsonNavigations(string filePath);
}
