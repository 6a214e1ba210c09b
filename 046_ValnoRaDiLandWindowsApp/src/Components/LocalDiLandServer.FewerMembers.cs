/*
 * Serves IDiLandServer calls, which can arrive through .NET remoting, by mapping them onto
 * repository directories and the application core. It reads exported data, the export index,
 * hashed export files and public files. It accepts order files into an OrderName.TMP directory
 * under incoming orders, which ConfirmOrder later renames to .COM. The print, export and reload
 * calls are one-way and pass the work to the core. Each method that builds a file path from caller
 * input checks it with IsWithinDirectory first and throws or returns null if it escapes its root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using IDiLandServer = ValnoRa.DiLand.Library.Components.IDiLandServer;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class LocalDiLandServer : MarshalByRefObject, IDiLandServer
    {
        #region Constructors

        public LocalDiLandServer(DiLandAppCoreBase core)
        {
            this.core = core;
        }

        #endregion

        #region IDiLandServer implementation

        /// <summary>
        /// Synchronization is offered only when Data.zip exists in the repository directory.
        /// </summary>
        public bool CanSynchronize()
        {
            DirectoryInfoEx directory = DiLandRepository.Current.Directory;
            return directory.GetChildFile("Data.zip").Exists;
        }

        /// <summary>
        /// Example: "Order42.XML" becomes "Order42.TMP", which is renamed to "Order42.COM". Both
        /// the source and the target must resolve inside the incoming orders directory, so a name
        /// such as "..\x" is rejected before anything is renamed.
        /// </summary>
        public void ConfirmOrder(string orderName)
        {
            // The TMP is changed by a COM
            string tmpDirectoryName = Path.ChangeExtension(orderName, ".TMP");
            
            DirectoryInfoEx incomingDirectory = DiLandRepository.Current.IncomingOrdersDirectory;
            DirectoryInfoEx tmpDirectory = incomingDirectory.GetChildDirectory(tmpDirectoryName);
            string newDirectoryName = Path.ChangeExtension(tmpDirectoryName, ".COM");
            if (IsWithinDirectory(incomingDirectory.FullName, tmpDirectory.FullName) == false
                || IsWithinDirectory(incomingDirectory.FullName, Path.Combine(incomingDirectory.FullName, newDirectoryName)) == false)
            {
                throw new ArgumentException("The order directory path is not within the incoming orders directory.");
            }

            tmpDirectory.Rename(newDirectoryName);
        }

        /// <summary>
        /// Static and public so that other code can lock on the same object around Index.xml;
        /// GetExportedDataIndex reads the file only while holding it.
        /// </summary>
        public static readonly object IndexFileSyncObject = new object();

        /// <summary>
        /// As a remoting one-way call, the caller does not wait and sees no exception; the method
        /// only queues the export in the core.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void ExportPhotos()
        {
            core.EnqueueExportPhotos();
        }

        /// <summary>
        /// Gets the exported data file.
        /// If the file does not exist null is returned.
        /// </summary>
        public byte[] GetExportedDataFile()
        {
            // Locking on this instance serializes this method with GetExportedDataHash, so they
            // never read the exported file at the same moment. The whole file is loaded into
            // memory.
            lock (this)
            {
                FileInfoEx dataFile = DiLandRepository.Current.GetExportedDataFile();
                if (dataFile.Exists == false)
                {
                    return null;
                }

                byte[] bytes = File.ReadAllBytes(dataFile.FullName);
                return bytes;
            }
        }

        /// <summary>
        /// Gets the exported data hash.
        /// If the file does not exist, null is returned.
        /// </summary>
        public string GetExportedDataHash()
        {
            lock (this)
            {
                FileInfoEx dataFile = DiLandRepository.Current.GetExportedDataFile();
                if (dataFile.Exists == false)
                {
                    return null;
                }

                string hash = dataFile.Hash();
                return hash;
            }
        }

        public string GetExportedDataIndex()
        {
            DirectoryInfoEx directory = DiLandRepository.Current.ExportDataToClientsDirectory;
            FileInfoEx f = directory.GetChildFile("Index.xml");

            lock (IndexFileSyncObject)
            {
                string xml = f.ReadAllTextOrDefault(null);
                return xml;
            }
        }

        /// <summary>
        /// The caller's hash is used directly as a file name. The containment check rejects names
        /// that resolve outside the export directory, and null is returned both for those and for
        /// missing files.
        /// </summary>
        public byte[] GetExportedFile(string hash)
        {
            DirectoryInfoEx directory = DiLandRepository.Current.ExportDataToClientsDirectory;
            FileInfoEx file = directory.GetChildFile(hash);
            if (IsWithinDirectory(directory.FullName, file.FullName) && file.Exists)
            {
                byte[] result = File.ReadAllBytes(file.FullName);
                return result;
            }

            return null;
        }

        public Guid GetLastSynchronizationKey()
        {
            return core.LastSynchronizationKey;
        }

        /// <summary>
        /// Lists only non-system products that have a default output channel. The width and height
        /// are taken crosswise: a channel with minimum width 1800 and minimum height 1200 yields
        /// PixelWidth 1200 and PixelHeight 1800. The session is disposed once the XML string is
        /// built.
        /// </summary>
        public string GetProducts()
        {
            var allProductsInfo = new XElement("Data");
            
            using (Session session = new Session())
            {
                var products = DomainHelper.GetAllProducts(session);
                foreach (Product p in products)
                {
                    if (p.IsSystem == false && p.DefaultOutputProfileChannel != null)
                    {
                        var xml = new XElement("Product");
                        xml.SetAttributeValue("Name", p.Name);
                        xml.SetAttributeValue("PixelWidth", (int)p.DefaultOutputProfileChannel.MinHeightInPixels);      // the orientation is inverted (+ confusioning!)
                        xml.SetAttributeValue("PixelHeight", (int)p.DefaultOutputProfileChannel.MinWidthInPixels);      // the orientation is inverted (+ confusioning!)
                        allProductsInfo.Add(xml);
                    }
                }

                return allProductsInfo.ToString();
            }
        }

        /// <summary>
        /// Retrieves a file given the virtual path.
        /// </summary>
        public byte[] GetPublicFile(string virtualPath)
        {
            string root = DiLandRepository.Current.PublicDirectory.FullName;
            
            // Path.Combine returns virtualPath unchanged when it is rooted, so the containment
            // check is what rejects absolute paths and ".." segments that leave the public
            // directory.
            string fullPath = Path.Combine(root, virtualPath);
            if (IsWithinDirectory(root, fullPath) && File.Exists(fullPath))
            {
                byte[] contents = File.ReadAllBytes(fullPath);
                return contents;
            }

            return null;
        }

        /// <summary>
        /// Gets the list of all paths within the public directory.
        /// </summary>
        public ICollection<SharedFileInfo> GetPublicFiles()
        {
            string directory = DiLandRepository.Current.PublicDirectory.FullName;

            DirectoryInfo info = new DirectoryInfo(directory);
            // Skips the root and its separator. With root "C:\Pub" and file "C:\Pub\a\b.jpg",
            // index is 7 and the relative path is "a\b.jpg". Files with a .tmp extension, in any
            // case, are left out.
            int index = directory.Length + 1;

            var files = info.GetFiles("*.*", SearchOption.AllDirectories);

            ICollection<SharedFileInfo> result = files
                .Where(f => Path.GetExtension(f.Name).Equals(".tmp", StringComparison.OrdinalIgnoreCase) == false)
                .Select(f => new SharedFileInfo(f.FullName.Substring(index)))
                .ToList();
            
            return result;
        }

        /// <summary>
        /// A null lease means remoting never expires this object, so clients' proxies stay valid
        /// for the life of the application domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        
        /// <summary>
        /// Envelope receipts use the envelope printer, while the other print methods use the
        /// receipt printer. In each of them a printing failure is logged rather than thrown,
        /// because a one-way caller could not receive it.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            try
            {
                // Do the actual printing
                IReceiptPrinter printer = core.CreateEnvelopePrinter();
                printer.PrintOrderEnvelopeReceipt(receiptParameters, orderReceiptElement);
            }
            catch (Exception ex)
            {
                core.Logger.Error(ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            try
            {
                // Do the actual printing
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintOrderProcessConfirmationReceipt(receiptParameters, orderReceiptElement, price);
            }
            catch (Exception ex)
            {
                core.Logger.Error(ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            try
            {
                // Do the actual printing
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintOrderSummaryReceipt(receiptParameters, orderReceiptElement);
            }
            catch (Exception ex)
            {
                core.Logger.Error(ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            try
            {
                // Do the actual printing
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintTestReceipt(receiptParameters);
            }
            catch (Exception ex)
            {
                core.Logger.Error(ex);
            }
        }
        
        /// <summary>
        /// Writes one file of an order into OrderName.TMP under incoming orders. Both the directory
        /// and the file path must stay inside their parents. Any existing file of that name is
        /// deleted first, so repeating the call replaces the file.
        /// </summary>
        public void PutOrderFile(string orderName, string fileName, byte[] bytes)
        {
            string tmpDirectoryName = Path.ChangeExtension(orderName, ".TMP");
            
            DirectoryInfoEx incomingDirectory = DiLandRepository.Current.IncomingOrdersDirectory;
            DirectoryInfoEx tmpDirectory = incomingDirectory.GetChildDirectory(tmpDirectoryName);
            FileInfoEx tmpFile = tmpDirectory.GetChildFile(fileName);
            if (IsWithinDirectory(incomingDirectory.FullName, tmpDirectory.FullName) == false
                || IsWithinDirectory(tmpDirectory.FullName, tmpFile.FullName) == false)
            {
                throw new ArgumentException("The order file path is not within the incoming orders directory.");
            }

            tmpFile.SafeDelete();
            
            File.WriteAllBytes(tmpFile.FullName, bytes);
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void ReloadPhotosByAcquisitionKey(object photoAcquisitionKey)
        {
            core.PhotoLoader.ReloadPhotosByAcquisitionKey(photoAcquisitionKey);
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void ReloadPhotosByUpdateKey(string updateKey)
        {
            core.PhotoLoader.ReloadPhotosByUpdateKey(updateKey);
        }

        public bool Supports(string function)
        {
            // Always false, so callers are told that no optional function is supported.
            return false;
        }

        /// <summary>
        /// Returning without an exception is the whole test, showing that the remote call reached
        /// this object.
        /// </summary>
        public void TestConnection()
        {
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void WakeUpOrderProcessor()
        {
            core.OrderProcessor.WakeUp();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test, and the root gets exactly one
        /// trailing separator so that "C:\In2\x" is not accepted under "C:\In". Example: root C:\In
        /// and path C:\In\..\x resolve to C:\x, which returns false. The comparison ignores case.
        /// </summary>
        private static bool IsWithinDirectory(string root, string path)
        {
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Private fields

        private readonly DiLandAppCoreBase core;

        #endregion
    }
}
