namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    /// <summary>
    /// Provides only a public parameterless constructor.
    /// </summary>
    public class BytesInversionImageEncryptor : IImageEncryptor
    {
        public BytesInversionImageEncryptor()
        {
        }
    }
}
