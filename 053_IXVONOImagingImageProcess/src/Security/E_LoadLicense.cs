/*
 * Result codes for loading a license: zero means success, and each failure takes the next number
 * in declaration order.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using IXVONO;


namespace IXVONO.Imaging.ImageProcess.Security
{
    /// <summary>
    /// Inserting a member renumbers every member after it.
    /// </summary>
    internal enum E_LoadLicense : uint
    {
        LICENSE_OK = 0,          
        LICENSE_FILE_NOT_FOUND,
        INVALID_LICENSE_FILE,    
        INVALID_LICENSE_FORMAT,  
        INVALID_PRODUCT_NAME,    
        INVALID_LICENSE_VALID_UNTIL,
        INVALID_LICENSE_EXPIRED, 
        INVALID_LICENSE_SIGNATURE,
        INVALID_LICENSE_PRINTER,
        LICENSE_ERROR            
    };
}
