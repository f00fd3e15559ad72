using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace valdaRia.Core.Domain.Extensions;

/// <summary>
/// AES-256 in CBC mode, keyed by the SHA-256 of the company's hash key. The cipher text is
/// URL-safe base64 of the 16-byte IV followed by the encrypted bytes, so it can travel in a link.
/// </summary>
public static class StringCryptoExtensions
{
    public static string EncryptString(this string plainText, string key)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        var iv = RandomNumberGenerator.GetBytes(16);
        return Base64Url.EncodeToString([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv)]);
    }

    public static string DecryptString(this string cipherText, string key)
    {
        var bytes = Base64Url.DecodeFromChars(cipherText);
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
    }
}
