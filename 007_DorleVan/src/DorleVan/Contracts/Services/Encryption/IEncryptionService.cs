/*
 * Opens encrypting or decrypting streams over a file path, or reads a whole file decrypted into
 * memory.
 */
using System.IO;

namespace DorleVan.Contracts.Services.Encryption
{
    public interface IEncryptionService
    {
        Stream GetEncryptingStream(string filePath);

        Stream GetDecryptingStream(string filePath);

        byte[] GetDecryptedBytes(string filePath);
    }
}
