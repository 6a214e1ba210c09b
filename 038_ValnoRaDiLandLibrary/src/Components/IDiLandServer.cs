/*
 * Defines the operations a client uses against a DiLand server: synchronization checks and keys,
 * exported data and files fetched as bytes, hashes or index strings, and public files by virtual
 * path. It also covers uploading and confirming order files, reloading photos by acquisition or
 * update key, and several receipt prints. Each receipt print takes ReceiptParameters plus an order
 * receipt element string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Components
{
    public interface IDiLandServer
    {
        bool CanSynchronize();
        void ConfirmOrder(string orderName);
        void ExportPhotos();
        byte[] GetExportedDataFile();
        string GetExportedDataHash();
        string GetExportedDataIndex();
        byte[] GetExportedFile(string hash);
        Guid GetLastSynchronizationKey();
        string GetProducts();
        byte[] GetPublicFile(string virtualPath);
        ICollection<SharedFileInfo> GetPublicFiles();
        string[] GetTransferredOrderFiles(string orderName);
        void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);
        void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price);
        void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);
        void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement);
        void PrintTestReceipt(ReceiptParameters receiptParameters);
        void PutOrderFile(string orderName, string fileName, byte[] bytes);
        void ReloadPhotosByAcquisitionKey(object key);
        void ReloadPhotosByUpdateKey(string updateKey);
        /// <summary>
        /// Takes a function name as a string and answers with a bool, so availability can be tested
        /// per feature.
        /// </summary>
        bool Supports(string function);
        void TestConnection();
        void WakeUpOrderProcessor();

    }
}
