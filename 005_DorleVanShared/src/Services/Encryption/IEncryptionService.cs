/*
 * Wraps a file path in an encrypting or decrypting stream, or returns its decrypted bytes whole.
 */
using System.IO;

namespace DorleVan.Shared.Services.Encryption
{
    public interface IEncryptionService
    {
        Stream GetEncryptingStream(string filePath);

        Stream GetDecryptingStream(string filePath);

        byte[] GetDecryptedBytes(string filePath);
    }
}
