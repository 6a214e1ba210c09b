namespace ValnoRa.Base.Imaging.ImageEncryptors
{
    /// <summary>
    /// Inverts every bit of every byte; the same inversion gives the bytes back.
    /// </summary>
    public class BytesInversionImageEncryptor : IImageEncryptor
    {
        public BytesInversionImageEncryptor()
        {
        }

        public byte[] Encrypt(byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)~data[i];
            }
            return result;
        }

        public byte[] Decrypt(byte[] data)
        {
            return Encrypt(data);
        }
    }
}
