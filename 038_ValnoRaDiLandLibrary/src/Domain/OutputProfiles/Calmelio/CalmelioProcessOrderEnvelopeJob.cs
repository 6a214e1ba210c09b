/*
 * Abstract base job for Calmelio envelopes: CreateOrderDirectory casts the envelope's output
 * profile, clears a child folder named from the current time, the purged end-user name and the
 * envelope number, remembers the envelope number, then hands the folder to the subclass through
 * CreateCalmeLioOrderDirectory. GetNextFileName, GetEndUser and GetClientVersion are helpers for
 * that subclass step. File names rely on the stored envelope number, so they are only meaningful
 * once CreateOrderDirectory has run.
 */
using System;
using System.Reflection;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    abstract class CalmelioProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        private string envelopeNumber;

        protected abstract void CreateCalmeLioOrderDirectory(CalmelioOutputProfile outputProfile, OrderEnvelope orderEnvelope, DirectoryInfoEx orderDirectory);

        protected string GetClientVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            return version.Major + "." + version.Minor + "." + version.Build;
        }

        public CalmelioProcessOrderEnvelopeJob( Object orderEnvelopeKey)
            : base( orderEnvelopeKey, null)
        {

        }

        /// <summary>
        /// Counts names handed out by GetNextFileName on this instance, starting from 1.
        /// </summary>
        private int fileCounter = 0;

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            CalmelioOutputProfile outputProfile = (CalmelioOutputProfile)orderEnvelope.OutputProfile;

            DirectoryInfoEx orderDirectory = GetOrderDirectory(orderEnvelope, directory);

            // Must be set before the subclass call below, because GetNextFileName builds names
            // from it.
            envelopeNumber = orderEnvelope.Number;

            CreateCalmeLioOrderDirectory(outputProfile, orderEnvelope, orderDirectory);
        }

        protected string GetEndUser(Order order)
        {
            // With a phone the result is the name, a space, a line break and "Tel. " plus the
            // number; without one the trailing space is trimmed, so "Rossi" stays "Rossi".
            string endUserPhone = string.Empty;
            
            if(!string.IsNullOrEmpty(order.EndUserPhone))
                endUserPhone = "\r\nTel. " + order.EndUserPhone;
            
            return (order.EndUserName + " " + endUserPhone).Trim();
        }

        protected string GetNextFileName()
        {
            fileCounter++;
            // Pads the counter to three digits: the first call for envelope 123 gives
            // "001_123.jpg"; from 1000 on it grows to four digits.
            return String.Format("{0:000}_{1}.jpg", fileCounter, envelopeNumber);
        }

        private DirectoryInfoEx GetOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            string orderDirectoryName = GetOrderDirectoryName(orderEnvelope);
            DirectoryInfoEx tempDirectory = directory.GetChildDirectory(orderDirectoryName);
            // Empties any existing folder of the same name so files from an earlier run do not mix
            // with the new ones.
            tempDirectory.SafeDeleteContent();

            return tempDirectory;
        }

        private string GetOrderDirectoryName(OrderEnvelope envelope)
        {
            return string.Format("{0:yyyy_MM_dd_HHmm}_{1}_{2}", DateTime.Now, envelope.Order.PurgedEndUserName, envelope.Number);
        }
    }
}
