using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GALREVAN.UsersMng.ImportExportBusiness;

/// <summary>
/// The export file: the UTF-8 JSON array of the items, AES-encrypted with the SHA-256 of the
/// setting ImportExport:SecretKey, its random IV written before the ciphertext.
/// </summary>
public class EncryptedJsonFile
{
    private const int IvLength = 16;
    private readonly byte[] _key;

    public EncryptedJsonFile(IConfiguration configuration)
    {
        _key = SHA256.HashData(Encoding.UTF8.GetBytes(configuration["ImportExport:SecretKey"]));
    }

    public async Task Write<T>(string path, List<T> items)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        var iv = RandomNumberGenerator.GetBytes(IvLength);
        var cipherText = aes.EncryptCbc(JsonSerializer.SerializeToUtf8Bytes(items), iv);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        await File.WriteAllBytesAsync(path, [.. iv, .. cipherText]);
    }

    /// <summary>
    /// Throws when the file was not written by Write with the same key.
    /// </summary>
    public async Task<List<T>> Read<T>(string path)
    {
        var bytes = await File.ReadAllBytesAsync(path);
        using var aes = Aes.Create();
        aes.Key = _key;
        var plainText = aes.DecryptCbc(bytes.AsSpan(IvLength), bytes.AsSpan(0, IvLength));
        return JsonSerializer.Deserialize<List<T>>(plainText);
    }
}
