/*
 * Supplies encryption key material as a raw byte array.
 */
namespace DorleVan.Shared.Services.Encryption
{
    public interface IEncryptionKeyProvider
    {
        byte[] GetKey();
    }
}
