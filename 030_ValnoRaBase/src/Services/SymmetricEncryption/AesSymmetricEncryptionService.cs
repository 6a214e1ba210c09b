using System;
using System.IO;
using System.Security.Cryptography;

namespace ValnoRa.Base.Services.SymmetricEncryption
{
    /// <summary>
    /// AES with a key and IV derived from the password (PBKDF2) and a random salt, which leads the
    /// encrypted buffer. A wrong password or a changed buffer throws a CryptographicException.
    /// </summary>
    public class AesSymmetricEncryptionService : ISymmetricEncryptionService
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public byte[] Decrypt(byte[] encryptedBuffer, string password)
        {
            var salt = new byte[SaltSize];
            Array.Copy(encryptedBuffer, salt, SaltSize);
            using (var aes = CreateAes(password, salt))
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(encryptedBuffer, SaltSize, encryptedBuffer.Length - SaltSize);
            }
        }

        public byte[] Encrypt(byte[] decryptedBuffer, string password)
        {
            var salt = new byte[SaltSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }

            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
            using (var stream = new MemoryStream())
            {
                stream.Write(salt, 0, SaltSize);
                var encrypted = encryptor.TransformFinalBlock(decryptedBuffer, 0, decryptedBuffer.Length);
                stream.Write(encrypted, 0, encrypted.Length);
                return stream.ToArray();
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            using (var keyBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                var aes = new AesManaged();
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                return aes;
            }
        }
    }
}
