namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    /// <summary>
    /// Marks the image encryptors.
    /// </summary>
    public interface IImageEncryptor
    {
    }
}
