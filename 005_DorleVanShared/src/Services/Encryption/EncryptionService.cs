/*
 * Encrypts and decrypts files with AES-256 in CFB mode, using keys derived from a provider's key
 * through PBKDF2 with 300 iterations. Each encrypted file begins with its own 32-byte random salt,
 * followed by the ciphertext. Decryption reads that salt back and derives the same key and IV from
 * it. The per-instance salt, key and IV set in the constructor fix the algorithm settings and the
 * salt length that decryption reads.
 */
using System.Security.Cryptography;

namespace DorleVan.Shared.Services.Encryption;

public sealed class EncryptionService : IEncryptionService {
  private readonly byte[] _salt;
  private readonly byte[] _keyAsBytes;
  private readonly RijndaelManaged _aes;

  public EncryptionService(IEncryptionKeyProvider encryptionKeyProvider) {
    _keyAsBytes = encryptionKeyProvider.GetKey();
    // One salt is generated per instance for the default key and IV; each encrypted file gets its own salt.
    _salt = GenerateRandomSalt();
    _aes = new RijndaelManaged {
      KeySize = 256,
      BlockSize = 128,
      Padding = PaddingMode.PKCS7,
      Mode = CipherMode.CFB
    };

    var key = new Rfc2898DeriveBytes(_keyAsBytes, _salt, 300);
    // Consecutive GetBytes calls continue one derived stream: the first 32 bytes become the key
    // and the next 16 the IV. Decryption must request them in this same order.
    _aes.Key = key.GetBytes(_aes.KeySize / 8);
    _aes.IV = key.GetBytes(_aes.BlockSize / 8);
  }
  
  /// <summary>
  /// Returns a new 32-byte array filled by the cryptographic random generator.
  /// </summary>
  private static byte[] GenerateRandomSalt() {
    var data = new byte[32];
    using var rng = new RNGCryptoServiceProvider();
    for (var i = 0; i < 10; i++) {
      rng.GetBytes(data);
    }

    return data;
  }

  public Stream GetEncryptingStream(string filePath) {
    var salt = GenerateRandomSalt();
    var fileStream = new FileStream(filePath, FileMode.Create); 
    // The salt is written unencrypted before any ciphertext, so the decrypting side can read it
    // back first.
    fileStream.Write(salt, 0, salt.Length);
    var key = new Rfc2898DeriveBytes(_keyAsBytes, salt, 300);
    // The caller owns the returned stream. Disposing it also disposes the file stream and writes
    // the final block.
    return new CryptoStream(fileStream, _aes.CreateEncryptor(key.GetBytes(_aes.KeySize / 8), key.GetBytes(_aes.BlockSize / 8)), CryptoStreamMode.Write);
  }

  /// <summary>
  /// Key and IV are derived from the salt read from the file, without changing the shared salt,
  /// key or IV.
  /// </summary>
  public Stream GetDecryptingStream(string filePath) {
    var fileStream = new FileStream(filePath, FileMode.Open); 
    // Reads as many bytes as the instance salt holds, which matches the 32 bytes written by
    // GetEncryptingStream.
    var salt = new byte[_salt.Length];
    fileStream.Read(salt, 0, salt.Length);
    var key = new Rfc2898DeriveBytes(_keyAsBytes, salt, 300);
    return new CryptoStream(fileStream, _aes.CreateDecryptor(key.GetBytes(_aes.KeySize / 8), key.GetBytes(_aes.BlockSize / 8)), CryptoStreamMode.Read);
  }

  /// <summary>
  /// Reads the whole file into memory, and both streams are disposed before the result is used.
  /// </summary>
  public byte[] GetDecryptedBytes(string filePath) {
    using var memoryStream = new MemoryStream();
    using var decryptingStream = GetDecryptingStream(filePath);
    decryptingStream.CopyTo(memoryStream);
    return memoryStream.ToArray();
  }
}
