/*
 * Stores email attachments encrypted on disk, in one subdirectory per directory key, and later
 * decrypts them into a folder the caller chooses. StoreAttachments saves each attachment under a
 * new GUID name and encrypts it with the hashed file key. It records GUID-to-original-name pairs
 * in an XML list, which is itself encrypted and Base64-encoded into Files.xml, and it writes the
 * current time into Info.ini. ExtractAttachmentsTo reverses this with the same hashed file key,
 * Purge deletes subdirectories whose Info.ini date is older than a limit, and the other public
 * methods find the subdirectory by hashing the directory key the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Org.Mentalis.Files;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Services.SymmetricEncryption;

using ValnoRa.DiLand.Library.Domain;


namespace ValnoRa.DiLand.Library.Components
{
    // EmailPhotoSourceManager
    public class EmailPhotoSourceManager
    {
        // XmlFilesName
        private const string XmlFilesName = "Files.xml";


        // emailStorageDirectory
        private readonly DirectoryInfoEx emailStorageDirectory;

        // encryptionService
        private readonly ISymmetricEncryptionService encryptionService;


        // EmailPhotoSourceManager
        public EmailPhotoSourceManager(string emailStorageDirectory, ISymmetricEncryptionService encryptionService)
        {
            // Root that holds one subdirectory per hashed directory key; every public method finds
            // its target from here.
            this.emailStorageDirectory = new DirectoryInfoEx(emailStorageDirectory, true);
            // The same service and the same hashed file key encrypt both the attachment bytes and
            // the Files.xml list, so storing and extracting must be given equal keys.
            this.encryptionService = encryptionService;
        }


        // DeleteDirectory
        public void DeleteDirectory(string directoryKey)
        {
            // emailStorageDirectory.GetChildDirectory
            var emailsDirectory = emailStorageDirectory.GetChildDirectory(
                StringUtils.Hash(directoryKey)
            );
            // emailsDirectory.SafeDelete
            emailsDirectory.SafeDelete();
        }

        // DirectoryExists
        public bool DirectoryExists(string directoryKey)
        {
            // emailStorageDirectory.GetChildDirectory
            var emailsDirectory = emailStorageDirectory.GetChildDirectory(
                StringUtils.Hash(directoryKey),
                false
            );

            // result
            var result = emailsDirectory.Exists;
            // ExtractAttachmentsTo relies on this check, so an unknown directory key writes no
            // files and raises no error.
            return result;
        }

        // ExtractAttachmentsTo
        public void ExtractAttachmentsTo(string directoryKey, string fileKey, string destinationFullPath)
        {
            // destinationDirectory
            var destinationDirectory = new DirectoryInfoEx(destinationFullPath, true);

            // DirectoryExists
            if (DirectoryExists(directoryKey))
            {
                // emailDirectory
                var emailDirectory = emailStorageDirectory.GetChildDirectory(
                    StringUtils.Hash(directoryKey)
                );

                // xmlFilesFile
                var xmlFilesFile = emailDirectory.GetChildFile(XmlFilesName);

                // xmlFilesDocument
                var xmlFilesDocument = XDocument.Parse(DecryptString(File.ReadAllText(xmlFilesFile.FullName), StringUtils.Hash(fileKey)));

                // Dictionary
                // files
                var files = new Dictionary<string, string>();
                // Descendants
                foreach (var element in xmlFilesDocument.Descendants("File"))
                {
                    // files
                    files.Add(element.Attribute("EncryptedFileName").Value, element.Value);
                }

                // file/files
                foreach (var fileArray in files)
                {
                    // encryptedFile
                    var encryptedFile = emailDirectory.GetChildFile(fileArray.Key);

                    // destinationFile
                    var destinationFile = destinationDirectory.GetChildFile(fileArray.Value);

                    // the file must stay inside the destination directory
                    if (!IsInsideDirectory(destinationFullPath, destinationFile.FullName))
                    {
                        // An entry whose target path resolves outside destinationFullPath is
                        // skipped without being decrypted and without an error, and the remaining
                        // entries are still extracted.
                        continue;
                    }

                    // encryptionService
                    // decryptedData
                    var decryptedData = encryptionService.Decrypt(File.ReadAllBytes(encryptedFile.FullName), StringUtils.Hash(fileKey));

                    // File.WriteAllBytes
                    File.WriteAllBytes(destinationFile.FullName, decryptedData);
                }
            }
        }

        // maintenance
        public void Purge(DateTime limitDate)
        {
            // exception
            Exception exception = null;

            // directories
            foreach (var directory in emailStorageDirectory.GetDirectories("*"))
            {
                // libera eccezioni poichè potrebbero esistere directory inutilizzate (DirectoryInfo.dat)
                try
                {
                    // infoFile
                    var infoFile = directory.GetChildFile("Info.ini");

                    // reader
                    var reader = new IniReader(infoFile.FullName);

                    // dateTimeString
                    var dateTimeString = reader.ReadString("Data", "Date", string.Empty);
                    // An empty or absent Date value leaves the directory in place, so such
                    // directories are never purged here.
                    if (StringUtils.HasContent(dateTimeString))
                    {
                        // dateTime
                        var dateTime = XmlConvert.ToDateTime(dateTimeString, XmlDateTimeSerializationMode.Local);
                        // The test is strictly earlier: a directory stamped exactly at limitDate
                        // is kept, and one stamped a second before it is deleted. Dates are read
                        // in local mode, the same mode StoreAttachments uses to write them.
                        if (dateTime < limitDate)
                        {
                            directory.SafeDelete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is remembered instead of thrown, so the loop still visits every
                    // remaining directory; when several directories fail, only the last exception
                    // is kept.
                    exception = ex;
                }
            }
            if (exception != null)
            {
                // Rethrown only after all directories were processed, so deletions already made
                // stay in effect even though the caller sees an error.
                throw exception;
            }
        }

        // StoreAttachments
        public void StoreAttachments(string directoryKey, string fileKey, Dictionary<string, byte[]> attachments)
        {
            // directoryHash
            var directoryHash = StringUtils.Hash(directoryKey);

            // emailsDirectory
            var emailsDirectory = emailStorageDirectory.GetChildDirectory(directoryHash);

            // infoFile
            var infoFile = emailsDirectory.GetChildFile("Info.ini");

            // reader
            var reader = new IniReader(infoFile.FullName);

            // Date
            reader.Write("Data", "Date", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));

            // names
            var names = new Dictionary<string, string>();

            // xmlFilesDocument
            var xmlFilesDocument = new XElement("Data");


            // file/files
            foreach (var file in attachments)
            {
                // name
                var name = Guid.NewGuid().ToString();

                // encryptionService
                // encryptedFileData
                var encryptedFileData = encryptionService.Encrypt(file.Value, StringUtils.Hash(fileKey));

                // fileInfo
                var fileInfo = emailsDirectory.GetChildFile(name);

                // File.WriteAllBytes
                File.WriteAllBytes(fileInfo.FullName, encryptedFileData);

                // names.Add
                names.Add(name, file.Key);

                // xmlFilesDocument
                xmlFilesDocument.Add(new XElement("File", new XAttribute("EncryptedFileName", name), file.Key));
            }

            // xmlFilesText
            var xmlFilesText = xmlFilesDocument.ToString();

            // xmlFiles
            var xmlFiles = emailsDirectory.GetChildFile(XmlFilesName);

            // File.WriteAllText
            File.WriteAllText(xmlFiles.FullName, EncryptString(xmlFilesText, StringUtils.Hash(fileKey)));
        }


        /// <summary>
        /// Tells whether filePath lies beneath directoryPath once both are made absolute, comparing
        /// without regard to case.
        /// </summary>
        private static bool IsInsideDirectory(string directoryPath, string filePath)
        {
            var basePath = Path.GetFullPath(directoryPath);
            // Without the trailing separator, a base of C:\out would accept C:\outside\a.jpg,
            // because that string starts with C:\out; with it the prefix becomes C:\out\ and the
            // sibling folder is rejected.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses relative segments first, so C:\out\..\x.jpg becomes C:\x.jpg
            // and fails the prefix test.
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reverses EncryptString: Base64 text to encrypted bytes, decryption with the password,
        /// then UTF-8 decoding. Input that is not valid Base64 makes Convert.FromBase64String throw
        /// a FormatException.
        /// </summary>
        private string DecryptString(string str, string password)
        {
            // encryptionService
            var encryptionService = this.encryptionService;

            // encryptedData 
            var encryptedData = Convert.FromBase64String(str);

            // encryptionService.Decrypt
            var decryptedData = encryptionService.Decrypt(encryptedData, password);

            // decryptedString
            var decryptedString = Encoding.UTF8.GetString(decryptedData);

            // result
            return decryptedString;
        }

        /// <summary>
        /// Encodes the string as UTF-8, encrypts it and returns Base64, so the result can be
        /// written with File.WriteAllText and read back by DecryptString.
        /// </summary>
        private string EncryptString(string str, string password)
        {
            // encryptionService
            var encryptionService = this.encryptionService;

            // rawData
            var rawData = Encoding.UTF8.GetBytes(str);

            // encryptionService.Encrypt
            var encryptedData = encryptionService.Encrypt(rawData, password);

            // encryptedString
            var encryptedString = Convert.ToBase64String(encryptedData);

            // result
            return encryptedString;
        }
    }
}
