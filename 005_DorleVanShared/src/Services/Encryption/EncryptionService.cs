using System.Security.Cryptography;

namespace DorleVan.Shared.Services.Encryption;

/// <summary>
/// The file layout is a 32-byte salt followed by AES-CFB ciphertext. Key and IV are derived from
/// the provided key and that salt with 300 PBKDF2 rounds.
/// </summary>
public sealed class EncryptionService : IEncryptionService {
  private readonly byte[] _salt;
  private readonly byte[] _keyAsBytes;
  private readonly RijndaelManaged _aes;

  public EncryptionService(IEncryptionKeyProvider encryptionKeyProvider) {
    _keyAsBytes = encryptionKeyProvider.GetKey();
    // One salt is generated per instance, and every file this instance encrypts reuses it.
    _salt = GenerateRandomSalt();
    _aes = new RijndaelManaged {
      KeySize = 256,
      BlockSize = 128,
      Padding = PaddingMode.PKCS7,
      Mode = CipherMode.CFB
    };

    var key = new Rfc2898DeriveBytes(_keyAsBytes, _salt, 300);
    _aes.Key = key.GetBytes(_aes.KeySize / 8);
    _aes.IV = key.GetBytes(_aes.BlockSize / 8);
  }
  
  private static byte[] GenerateRandomSalt() {
    var data = new byte[32];
    using var rng = new RNGCryptoServiceProvider();
    for (var i = 0; i < 10; i++) {
      rng.GetBytes(data);
    }

    return data;
  }

  public Stream GetEncryptingStream(string filePath) {
    // The salt is written in clear before the ciphertext so decryption can derive the same key and
    // IV.
    var fileStream = new FileStream(filePath, FileMode.Create); 
    fileStream.Write(_salt, 0, _salt.Length);
    return new CryptoStream(fileStream, _aes.CreateEncryptor(), CryptoStreamMode.Write);
  }

  /// <summary>
  /// This overwrites the shared salt, key and IV, so later encryption uses the salt of the last
  /// decrypted file. Concurrent calls on one instance interfere with each other.
  /// </summary>
  public Stream GetDecryptingStream(string filePath) {
    var fileStream = new FileStream(filePath, FileMode.Open); 
    fileStream.Read(_salt, 0, _salt.Length);
    var key = new Rfc2898DeriveBytes(_keyAsBytes, _salt, 300);
    _aes.Key = key.GetBytes(_aes.KeySize / 8);
    _aes.IV = key.GetBytes(_aes.BlockSize / 8);
    return new CryptoStream(fileStream, _aes.CreateDecryptor(), CryptoStreamMode.Read);
  }

  public byte[] GetDecryptedBytes(string filePath) {
    using var memoryStream = new MemoryStream();
    using var decryptingStream = GetDecryptingStream(filePath);
    decryptingStream.CopyTo(memoryStream);
    return memoryStream.ToArray();
  }
}
