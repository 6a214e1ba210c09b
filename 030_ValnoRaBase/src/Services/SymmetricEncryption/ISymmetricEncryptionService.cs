/*
 * Contract to encrypt and decrypt byte buffers with a password string.
 */
namespace ValnoRa.Base.Services.SymmetricEncryption
{
    public interface ISymmetricEncryptionService
    {
        byte[] Decrypt(byte[] encryptedBuffer, string password);
        byte[] Encrypt(byte[] decryptedBuffer, string password);
    }
}
