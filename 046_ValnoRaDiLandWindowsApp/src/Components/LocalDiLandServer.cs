/*
 * Exposes the local repository and the app's core services as a remote server: clients download
 * exported data, public files and a product list, upload orders, trigger photo reloads and print
 * receipts. Uploaded orders are staged in an incoming directory under the order name with a .TMP
 * extension. PutOrderFile writes each file there, GetTransferredOrderFiles lists what has arrived,
 * and ConfirmOrder moves the folder into the orders directory as .COM and wakes the importer.
 * Every path built from a client-supplied name is checked with IsWithinDirectory before it is
 * used. Methods marked OneWay return nothing to the caller, so the print methods log their own
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Remoting.Messaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.Base.Components;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    /// <summary>
    /// Instances are passed by reference over remoting, so every call runs in this process against
    /// the shared core and repository.
    /// </summary>
    public class LocalDiLandServer : MarshalByRefObject, IDiLandServer
    {
        /// <summary>
        /// GetExportedDataIndex reads Index.xml only while holding this object, so any code locking
        /// the same public static object cannot run at the same time.
        /// </summary>
        public static readonly object IndexFileSyncObject = new object();

        private readonly DiLandAppCoreBase core;
        private readonly object putOrderFileLocker = new object();

        public LocalDiLandServer(DiLandAppCoreBase core)
        {
            this.core = core;
        }

        #region IDiLandServer Members

        public bool CanSynchronize()
        {
            // Synchronization is available only once a Data.zip exists in the repository's root
            // directory.
            return DiLandRepository.Current.Directory.GetChildFile("Data.zip").Exists;
        }

        public void ConfirmOrder(string orderName)
        {
            // For example, order "Order1" is staged in "Order1.TMP" under the incoming directory
            // and becomes "Order1.COM" in the orders directory.
            string tempName = Path.ChangeExtension(orderName, ".TMP");
            DirectoryInfoEx tempDirectory = GetIncomingOrdersDirectory().GetChildDirectory(tempName);
            string comName = Path.ChangeExtension(tempName, ".COM");
            DirectoryInfoEx comDirectory = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(comName, false);
            // Both the source and the destination are checked, because a name such as "..\\x"
            // could resolve outside either root.
            if (!IsWithinDirectory(GetIncomingOrdersDirectory().FullName, tempDirectory.FullName) ||
                !IsWithinDirectory(DiLandRepository.Current.OrdersDirectory.FullName, comDirectory.FullName))
            {
                throw new ArgumentException("Invalid order name.", "orderName");
            }
            
            tempDirectory.MoveTo(comDirectory.FullName);
            // The importer is woken only after the move, so it sees the completed .COM folder and
            // never a partly uploaded .TMP one.
            core.OrderImporter.WakeUp();
        }

        [OneWay]
        public void ExportPhotos()
        {
            core.EnqueueExportPhotos();
        }

        public byte[] GetExportedDataFile()
        {
            // Locking this instance stops GetExportedDataFile and GetExportedDataHash from running
            // at the same time on this server.
            lock (this)
            {
                FileInfoEx dataFile = DiLandRepository.Current.GetExportedDataFile();
                if (dataFile.Exists)
                {
                    return File.ReadAllBytes(dataFile.FullName);
                }
                // A null result tells the client that no exported data file exists yet.
                return null;
            }
        }

        public string GetExportedDataHash()
        {
            lock (this)
            {
                FileInfoEx dataFile = DiLandRepository.Current.GetExportedDataFile();
                if (dataFile.Exists)
                {
                    return dataFile.Hash();
                }
                return null;
            }
        }

        public string GetExportedDataIndex()
        {
            DirectoryInfoEx exportDataToClientsDirectory = DiLandRepository.Current.ExportDataToClientsDirectory;
            FileInfoEx dataIndexFile = exportDataToClientsDirectory.GetChildFile("Index.xml");

            lock (IndexFileSyncObject)
            {
                return dataIndexFile.ReadAllTextOrDefault(null);
            }
        }

        public byte[] GetExportedFile(string hash)
        {
            DirectoryInfoEx directory = DiLandRepository.Current.ExportDataToClientsDirectory;
            // The hash is used directly as a file name inside the export directory.
            FileInfoEx file = directory.GetChildFile(hash);

            // A hash containing separators or ".." that resolves outside the export directory
            // returns null, the same as a missing file.
            if (!IsWithinDirectory(directory.FullName, file.FullName))
            {
                return null;
            }

            if (file.Exists)
            {
                return File.ReadAllBytes(file.FullName);
            }
            return null;
        }

        public Guid GetLastSynchronizationKey()
        {
            return core.LastSynchronizationKey;
        }

        public string GetProducts()
        {
            // Only products that are not system products and have a default output profile channel
            // are written to the XML.
            XElement data = new XElement("Data");
            using (Session session = new Session())
            {
                ICollection<Product> products = DomainHelper.GetAllProducts(session);
                foreach (Product product in products)
                {
                    if (!product.IsSystem && product.DefaultOutputProfileChannel != null)
                    {
                        XElement productXml = new XElement("Product");
                        productXml.SetAttributeValue("Name", product.Name);
                        productXml.SetAttributeValue("PixelWidth",
                            (int)product.DefaultOutputProfileChannel.MinHeightInPixels);
                        productXml.SetAttributeValue("PixelHeight",
                            (int)product.DefaultOutputProfileChannel.MinWidthInPixels);

                        data.Add(productXml);
                    }
                }

                return data.ToString();
            }
        }

        public byte[] GetPublicFile(string virtualPath)
        {
            string basePath = DiLandRepository.Current.PublicDirectory.FullName;
            // If virtualPath is rooted, Path.Combine returns it unchanged, and the check below
            // then returns null for it.
            string fullPath = Path.Combine(basePath, virtualPath);
            if (!IsWithinDirectory(basePath, fullPath))
            {
                return null;
            }
            if (File.Exists(fullPath))
            {
                return File.ReadAllBytes(fullPath);
            }
            return null;
        }

        public ICollection<SharedFileInfo> GetPublicFiles()
        {
            string basePath = DiLandRepository.Current.PublicDirectory.FullName;
            DirectoryInfo dir = new DirectoryInfo(basePath);
            // The added 1 also strips the separator after the base path, so with base "C:\\Pub"
            // the file "C:\\Pub\\a\\b.jpg" is reported as "a\\b.jpg".
            int rootLength = basePath.Length + 1;
            FileInfo[] files = dir.GetFiles("*.*", SearchOption.AllDirectories);

            // Files with a .tmp extension are left out of the listing, compared without regard to
            // case.
            return files.Where(f => !Path.GetExtension(f.Name).Equals(
                ".tmp", StringComparison.OrdinalIgnoreCase)).Select(
                f => new SharedFileInfo(
                    f.FullName.Substring(rootLength))).ToList();
        }

        public string[] GetTransferredOrderFiles(string orderName)
        {
            string tempName = Path.ChangeExtension(orderName, ".TMP");
            DirectoryInfoEx tempDirectory = GetIncomingOrdersDirectory().GetChildDirectory(tempName);
            if (!IsWithinDirectory(GetIncomingOrdersDirectory().FullName, tempDirectory.FullName))
            {
                throw new ArgumentException("Invalid order name.", "orderName");
            }
            // Only file names are returned, not paths, so a client can see which files of the
            // order have already arrived.
            return tempDirectory.GetFiles("*").Select(x => x.Name).ToArray();
        }

        public override object InitializeLifetimeService()
        {
            // => Lease infinita
            return null;
        }

        [OneWay]
        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            // The call is one-way and the client receives no exception, so any printer failure is
            // only logged.
            try
            {
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintOrderEnvelopeReceipt(receiptParameters, orderReceiptElement);
            } catch (Exception e)
            {
                core.Logger.Error(e);
            }
        }

        [OneWay]
        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters,
            string orderReceiptElement, decimal price)
        {
            try
            {
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintOrderProcessConfirmationReceipt(receiptParameters, orderReceiptElement, price);
            }
            catch (Exception e)
            {
                core.Logger.Error(e);
            }
        }

        [OneWay]
        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            try
            {
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintOrderSummaryReceipt(receiptParameters, orderReceiptElement);
            }
            catch (Exception e)
            {
                core.Logger.Error(e);
            }
        }

        [OneWay]
        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            try
            {
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintSumUpTransactionCompletedReceipt(receiptParameters, orderEnvelopeElement);
            }
            catch (Exception e)
            {
                core.Logger.Error(e);
            }
        }

        [OneWay]
        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            try
            {
                IReceiptPrinter printer = core.CreateReceiptPrinter();
                printer.PrintTestReceipt(receiptParameters);
            }
            catch (Exception e)
            {
                core.Logger.Error(e);
            }
        }

        public void PutOrderFile(string orderName, string fileName, byte[] bytes)
        {
            DirectoryInfoEx tempDirectory = null;
            string tempName = Path.ChangeExtension(orderName, ".TMP");

            // The lock makes concurrent uploads of the same order resolve the staging directory
            // one at a time.
            lock (putOrderFileLocker)
            {
                tempDirectory = GetIncomingOrdersDirectory().GetChildDirectory(tempName);
            }

            if (!IsWithinDirectory(GetIncomingOrdersDirectory().FullName, tempDirectory.FullName))
            {
                throw new ArgumentException("Invalid order name.", "orderName");
            }

            // The file name is checked separately from the order name, so "..\\x" cannot write
            // beside the staging directory.
            FileInfoEx file = tempDirectory.GetChildFile(fileName);
            if (!IsWithinDirectory(tempDirectory.FullName, file.FullName))
            {
                throw new ArgumentException("Invalid file name.", "fileName");
            }
            file.SafeDelete();
            // The bytes go to a random name first and are then moved over the target, so the
            // target name only appears once the data is complete.
            FileInfoEx temp = tempDirectory.GetChildFile(Path.GetRandomFileName());
            File.WriteAllBytes(temp.FullName, bytes);
            temp.MoveTo(file.FullName, true);
        }

        [OneWay]
        public void ReloadPhotosByAcquisitionKey(object photoAcquisitionKey)
        {
            core.PhotoLoader.ReloadPhotosByAcquisitionKey(photoAcquisitionKey);
        }

        [OneWay]
        public void ReloadPhotosByUpdateKey(string updateKey)
        {
            core.PhotoLoader.ReloadPhotosByUpdateKey(updateKey);
        }

        public bool Supports(string function)
        {
            // Clients can ask about optional functions, and only "GetTransferredOrderFiles" is
            // reported as supported.
            switch (function)
            {
                case "GetTransferredOrderFiles":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Left empty on purpose: a call that returns without error shows the client the server can
        /// be reached.
        /// </summary>
        public void TestConnection()
        {
        }

        [OneWay]
        public void WakeUpOrderProcessor()
        {
            core.OrderProcessor.WakeUp();
        }

        #endregion IDiLandServer Members

        #region Private Methods

        private DirectoryInfoEx GetIncomingOrdersDirectory()
        {           
			return DiLandRepository.Current.IncomingOrdersDirectory;
        }

        private static bool IsWithinDirectory(string basePath, string path)
        {
            string root = Path.GetFullPath(basePath);
            // The trailing separator makes "C:\\Data" reject "C:\\DataOld\\f" while still
            // accepting "C:\\Data\\f".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // Both paths are normalized first, so ".." segments are resolved before the
            // comparison, which ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Private Methods
    }
}
