namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    /// <summary>
    /// Turns an image file's bytes into their stored form and back: Decrypt(Encrypt(x)) gives x.
    /// </summary>
    public interface IImageEncryptor
    {
        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] data);
    }
}
