/*
 * A pass-through IImageEncryptor: both directions return the same array instance unchanged.
 */
namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    public class NullImageEncryptor : IImageEncryptor
    {
        public byte[] Encrypt(byte[] data)
        {
            return data;
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }
    }
}
