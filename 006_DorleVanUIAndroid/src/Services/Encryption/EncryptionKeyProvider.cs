/*
 * Supplies key bytes backed by an RSA key pair in the Android Keystore, stored under a lowercased
 * alias. GetKey returns the encoded public key of the certificate stored for that alias, and
 * generates a new 2048-bit pair when there is none. If generation throws, the error is logged and
 * the UTF-8 bytes of the configured default key are returned instead. The keystore is loaded once
 * in the constructor and used for every lookup.
 */
namespace DorleVan.UI.Android.Services.Encryption;

public sealed class EncryptionKeyProvider : IEncryptionKeyProvider
{
    private const string KeyStoreName = "AndroidKeyStore";
    private const int KeySize = 2048;

    private readonly Context _context;
    private readonly KeyStore _androidKeyStore;
    private readonly string _keyName;
    private readonly string _defaultKey;
    private readonly ILogger _logger;

    public EncryptionKeyProvider(Context context, string keyName, string defaultKey, ILogger logger = null)
    {
        _context = context;
        // The alias is lowercased, so names that differ only in case map to the same keystore
        // entry.
        _keyName = keyName.ToLowerInvariant();
        _defaultKey = defaultKey;
        _logger = logger ?? LoggerService.Current.GetLogger(nameof(EncryptionKeyProvider));

        _androidKeyStore = KeyStore.GetInstance(KeyStoreName);
        // The Android keystore has to be loaded before it can be queried, and it takes no load
        // parameter here.
        _androidKeyStore.Load(null);
    }

    public byte[] GetKey()
    {
        var publicKey = GetPublicKey()?.GetEncoded();
        if (publicKey == null)
        {
            if(!TryCreateKeyPair())
            {
                return Encoding.UTF8.GetBytes(_defaultKey);
            }

            // The entry that was just generated is read again through the same lookup path.
            publicKey = GetPublicKey()?.GetEncoded();
        }

        return publicKey;
    }

    private IKey GetPublicKey()
    {
        return _androidKeyStore.ContainsAlias(_keyName)
            ? _androidKeyStore.GetCertificate(_keyName)?.PublicKey
            : null;
    }

    private bool TryCreateKeyPair()
    {
        try
        {
            CreateKeyPair();
            return true;
        }
        catch (Exception unexpectedError)
        {
            // A failure is logged and swallowed; the caller then falls back to the default key.
            _logger?.Error(unexpectedError, "Couldn't create encryption key: ");
        }

        return false;
    }

    private void CreateKeyPair()
    {
        // Any existing entry under the alias is deleted first, so the new pair replaces it.
        DeleteKey();
        CreateKeyPairGenerator().GenerateKeyPair();
    }

    private void DeleteKey()
    {
        if (_androidKeyStore.ContainsAlias(_keyName))
        {
            _androidKeyStore.DeleteEntry(_keyName);
        }
    }

    private KeyPairGenerator CreateKeyPairGenerator()
    {
        var keyPairGenerator = KeyPairGenerator.GetInstance("RSA", KeyStoreName);
        keyPairGenerator.Initialize(CreateKeyPairGeneratorSpec());
        return keyPairGenerator;
    }

    private IAlgorithmParameterSpec CreateKeyPairGeneratorSpec()
    {
        // The key is for encryption and decryption with PKCS#1 padding. Randomized encryption is
        // not required, and the size is KeySize bits.
        return new KeyGenParameterSpec.Builder(
                _keyName,
                KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
            .SetEncryptionPaddings(KeyProperties.EncryptionPaddingRsaPkcs1)
            .SetRandomizedEncryptionRequired(false)
            .SetKeySize(KeySize)
            .Build();
    }
}
