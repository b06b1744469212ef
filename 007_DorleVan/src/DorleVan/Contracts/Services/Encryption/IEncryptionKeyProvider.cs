/*
 * Supplies raw key bytes through one synchronous call.
 */
namespace DorleVan.Contracts.Services.Encryption
{
    public interface IEncryptionKeyProvider
    {
        byte[] GetKey();
    }
}
