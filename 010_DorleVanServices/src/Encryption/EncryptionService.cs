/*
 * Encrypts and decrypts files with AES in CFB mode, using key bytes from the key provider. Each
 * encrypted file starts with its own random 32-byte salt. PBKDF2 with 300 iterations turns that
 * salt into a 32-byte key and then a 16-byte IV. Decryption reads the salt back from the head of
 * the file and repeats the derivation in the same order. The constructor fixes the cipher settings
 * and the salt length that both directions rely on.
 */
using DorleVan.Contracts.Services.Encryption;
using System.IO;
using System.Security.Cryptography;

namespace DorleVan.Services.Encryption
{
    public sealed class EncryptionService : IEncryptionService
    {
        private readonly byte[] _salt;
        private readonly byte[] _keyAsBytes;

        private readonly RijndaelManaged _aes;

        public EncryptionService(IEncryptionKeyProvider encryptionKeyProvider)
        {
            _keyAsBytes = encryptionKeyProvider.GetKey();
            _salt = GenerateRandomSalt();
            _aes = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Padding = PaddingMode.PKCS7,
                Mode = CipherMode.CFB
            };
            var rfc = new Rfc2898DeriveBytes(_keyAsBytes, _salt, 300);
            _aes.Key = rfc.GetBytes(_aes.KeySize / 8);
            _aes.IV = rfc.GetBytes(_aes.BlockSize / 8);
        }

        /// <summary>
        /// Generates a random salt, generating a GUID and generating random bytes is insecure.
        /// Use a secure RNGCryptoServiceProvider for generating the salt.
        /// </summary>
        private static byte[] GenerateRandomSalt()
        {
            // Each of the ten passes overwrites the whole 32-byte buffer, so the returned salt
            // holds the bytes from the last pass.
            var salt = new byte[32];
            using (var rndCryptoServiceProvider = new RNGCryptoServiceProvider())
            {
                for (var i = 0; i < 10; i++)
                    rndCryptoServiceProvider.GetBytes(salt);

                return salt;
            }
        }

        public Stream GetEncryptingStream(string filePath)
        {
            // FileMode.Create overwrites any existing file; the salt is written unencrypted before
            // any ciphertext so decryption can find it.
            var outputFileStream = new FileStream(filePath, FileMode.Create);
            var salt = GenerateRandomSalt();
            var rfc = new Rfc2898DeriveBytes(_keyAsBytes, salt, 300);
            var key = rfc.GetBytes(_aes.KeySize / 8);
            var iv = rfc.GetBytes(_aes.BlockSize / 8);
            outputFileStream.Write(salt, 0, salt.Length);

            // The caller must dispose the returned stream so the final PKCS7-padded block is
            // written and the file is closed.
            return new CryptoStream(
                outputFileStream,
                _aes.CreateEncryptor(key, iv),
                CryptoStreamMode.Write);
        }

        public Stream GetDecryptingStream(string filePath)
        {
            var inputFileStream = new FileStream(filePath, FileMode.Open);

            // Read in the salt
            var salt = new byte[_salt.Length];
            inputFileStream.Read(salt, 0, salt.Length);

            //Generate the key; the shared salt, key and IV stay unchanged.
            var rfc = new Rfc2898DeriveBytes(_keyAsBytes, salt, 300);
            // Key bytes must be drawn before IV bytes, as in GetEncryptingStream, since both come
            // from one derived byte sequence.
            var key = rfc.GetBytes(_aes.KeySize / 8);
            var iv = rfc.GetBytes(_aes.BlockSize / 8);

            return new CryptoStream(
                inputFileStream,
                _aes.CreateDecryptor(key, iv),
                CryptoStreamMode.Read);
        }

        public byte[] GetDecryptedBytes(string filePath)
        {
            using (var memStream = new MemoryStream())
            using (var decryptStream = GetDecryptingStream(filePath))
            {
                decryptStream.CopyTo(memStream);
                return memStream.ToArray();
            }
        }
    }
}
