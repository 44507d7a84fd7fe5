using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Models.Models;

namespace GALREVAN.UsersMng.ImportExportBusiness;

/// <summary>
/// The import, export and decrypt logic that navigations, roles and rights share.
/// </summary>
public abstract class ImportExportService<TModel> where TModel : ItemModel, new()
{
    private readonly ImportExportDbContext _dbContext;
    private readonly EncryptedJsonFile _encryptedJsonFile;

    protected ImportExportService(ImportExportDbContext dbContext, EncryptedJsonFile encryptedJsonFile)
    {
        _dbContext = dbContext;
        _encryptedJsonFile = encryptedJsonFile;
    }

    /// <summary>
    /// Items are matched on Code within the application: a match takes the file's Name, any other
    /// item is added to the application.
    /// </summary>
    protected async Task Import(Guid appId, string filePath)
    {
        var items = await _encryptedJsonFile.Read<TModel>(filePath);
        var stored = await _dbContext.Set<TModel>().Where(item => item.ApplicationId == appId)
            .ToDictionaryAsync(item => item.Code);
        foreach (var item in items)
        {
            if (stored.TryGetValue(item.Code, out var existing))
            {
                existing.Name = item.Name;
                continue;
            }

            // Kept in the lookup too, so a Code the file repeats is not added twice.
            stored[item.Code] = new TModel { Id = Guid.NewGuid(), ApplicationId = appId, Code = item.Code, Name = item.Name };
            _dbContext.Add(stored[item.Code]);
        }

        await _dbContext.SaveChangesAsync();
    }

    protected async Task Export(Guid appId, string path, ItemQueryModel query)
    {
        var keyword = query.Keyword;
        var items = await _dbContext.Set<TModel>()
            .Where(item => item.ApplicationId == appId && (string.IsNullOrEmpty(keyword)
                || item.Code.Contains(keyword) || item.Name.Contains(keyword)))
            .OrderBy(item => item.Code)
            .ToListAsync();
        await _encryptedJsonFile.Write(path, items);
    }

    protected async Task<ResponseList<TModel>> Decrypt(string filePath) =>
        new() { Data = await _encryptedJsonFile.Read<TModel>(filePath) };
}
