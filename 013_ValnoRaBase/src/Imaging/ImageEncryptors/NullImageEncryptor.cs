namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    public class NullImageEncryptor : IImageEncryptor
    {
    }
}
