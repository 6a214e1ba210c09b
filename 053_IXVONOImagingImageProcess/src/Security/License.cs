/*
 * Pairs two strings, t and s, that LicenseAuthorization decodes from Base64 as signed data and its
 * signature; Save and Load read and write them as XML through Serializer.
 */
using System.IO;
using System.Security.Cryptography;

namespace IXVONO.Imaging.ImageProcess.Security
{
    public class License
  {
    public string t
    {
        get;
        set;
    }

    public string s
    {
        get;
        set;
    }
    

    public void Save(string fileName)
    {
        Serializer.Save<License>(this, fileName);
    }

    public static License Load(string fileName)
    {
        return Serializer.Load<License>(new FileInfo(fileName));
    }
  }
}
