/*
 * Describes a DiLand output profile whose orders are processed on a remote DiLand server, reached
 * through a remoting proxy on a fixed TCP port. Host and OutputProfilesFilter are kept as custom
 * properties, and jobs are built from them. GetCandidateHosts supplies the configured Host
 * followed by its IPv4 addresses. IsConnectionAvailable probes those candidates with a short
 * socket timeout, and GetDiLandServer returns a proxy for the first candidate that answers.
 * ThereAreLocalUpdates chains these calls: a socket probe, then the server's synchronization key
 * compared with the static lastKey, then a hash of the remote exported index compared with the
 * local IndexHash.txt.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using ValnoRa.DiLand.Library.Jobs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand
{
    [CreableType("DiLand")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DiLandOutputProfile : TransferOrderOutputProfile
    {
        /// <summary>
        /// Static, so it is shared by every DiLandOutputProfile in the process.
        /// ThereAreLocalUpdates overwrites it each time the remote server reports a different
        /// synchronization key.
        /// </summary>
        private static Guid lastKey;

        public override bool ComposeAllPagesBeforeProcess
        {
            get
            {
                return false;
            }
        }

        [DomainField("S_Config_OutputProfiles_DiLand_Host", DomainFieldType.String)]
        [Exportable]
        [NonPersistent]
        public string Host
        {
            get
            {
                // Returns null while unset; AddValidationErrors reports an empty Host as a
                // mandatory-field error, and the job factories return null for it.
                return this.GetCustomPropertyValue<string>("Host", null);
            }
            set
            {
                this.SetCustomPropertyValue("Host", value);
            }
        }

        public DirectoryInfoEx OrdersDirectory
        {
            get
            {
                // The full path of this folder is handed to every DiLandProcessOrderEnvelopeJob
                // created by GetProcessJob.
                return this.Directory.GetChildDirectory("Orders");
            }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_DiLand_OutputProfilesFilter", DomainFieldType.DiLandOutputProfileOriginalOutputProfileName)]
        public string OutputProfilesFilter
        {
            get
            {
                return this.GetCustomPropertyValue<string>("OutputProfilesFilter", null);
            }
            set
            {
                this.SetCustomPropertyValue("OutputProfilesFilter", value);
            }
        }

        public int Port
        {
            get
            {
                // The same port is used by the socket probe in IsConnectionAvailable and in the
                // remoting URI built by GetDiLandServerByHost.
                return 19200;
            }
        }

        public override bool PrintConfirmationBarcodeOnReceipt
        {
            get
            {
                return true;
            }
        }

        public override bool ProcessRemotely
        {
            get
            {
                return true;
            }
        }

        [DomainField("S_Config_OutputProfiles_DiLand_RemoteConfigurationCode", DomainFieldType.String)]
        [Exportable]
        [NonPersistent]
        public string RemoteConfigurationCode
        {
            get
            {
                return this.GetCustomPropertyValue<string>("RemoteConfigurationCode", null);
            }
            set
            {
                this.SetCustomPropertyValue("RemoteConfigurationCode", value);
            }
        }

        public bool RequiresNotes
        {
            get
            {
                return this.GetCustomPropertyValue("RequiresNotes", false);
            }
            set
            {
                this.SetCustomPropertyValue("RequiresNotes", value);
            }
        }

        public override bool SupportsNotes
        {
            get
            {
                // Notes are offered only when the stored RequiresNotes flag is set; that flag
                // defaults to false.
                return this.RequiresNotes;
            }
        }

        public override bool SupportsOrderTransfer
        {
            get
            {
                return false;
            }
        }

        public DiLandOutputProfile(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Runs after base initialization, so a newly created profile starts with the name
            // DiLand.
            this.Name = "DiLand";
        }

        public override bool ApplyWhiteBorders()
        {
            return false;
        }

        public override bool CanEnlarge()
        {
            return false;
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            // If either line's DiLand channel comes from one of these original profile types, the
            // two lines are never placed in the same envelope.
            string[] uniqueTypes = new string[] { "LuminSysOutputProfile", "FujiOutputProfile", "NoritsuOutputProfile", "DKSOutputProfile", "GarlaRaDigitalOutputProfile" };
            // OfType keeps only DiLand channels. If neither line has one, channels is empty, every
            // check below passes and the result is true.
            IEnumerable<DiLandOutputProfileChannel> channels = Enumerable.OfType<DiLandOutputProfileChannel>(new OutputProfileChannel[] { orderLine1.OutputProfileChannel, orderLine2.OutputProfileChannel });
            bool result;
            if (Enumerable.Any<DiLandOutputProfileChannel>(channels, (DiLandOutputProfileChannel x) => Enumerable.Contains<string>(uniqueTypes, x.OriginalOutputProfileType)))
            {
                result = false;
            }
            else if (Enumerable.Count<string>(Enumerable.Distinct<string>(Enumerable.Select<DiLandOutputProfileChannel, string>(channels, (DiLandOutputProfileChannel x) => x.CanExistInTheSameOrderEnvelopeCode.OrDefault("")))) > 1)
            {
                result = false;
            }
            else if (Enumerable.Count<string>(Enumerable.Distinct<string>(Enumerable.Select<DiLandOutputProfileChannel, string>(channels, (DiLandOutputProfileChannel x) => x.OutputProfileShippingFeeCode.OrDefault("")))) > 1)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        public override bool CanReduce()
        {
            return true;
        }

        public override string GetCustomFields()
        {
            // Only Host and OutputProfilesFilter are listed here, even though
            // RemoteConfigurationCode is also marked as a domain field.
            return "Host,OutputProfilesFilter";
        }

        public IDiLandServer GetDiLandServer()
        {
            Logger logger = LogManager.GetLogger(this, LoggerInformation.Debug);
            IEnumerable<string> candidateHosts = this.GetCandidateHosts();
            // Each candidate is tried in order, and the first whose TestConnection does not throw
            // is returned. A failure is logged and the loop moves on to the next candidate.
            foreach (string host in candidateHosts)
            {
                try
                {
                    logger.Info("Check", LogParams.Add("Host", host), null);
                    IDiLandServer server = this.GetDiLandServerByHost(host);
                    server.TestConnection();
                    logger.Info("OK", null, null);
                    return server;
                }
                catch (Exception exception)
                {
                    logger.Error(exception);
                }
            }
            // When every candidate fails, a proxy for Host is returned without testing it, so the
            // caller's first remote call can still throw.
            return this.GetDiLandServerByHost(this.Host);
        }

        public override LocalSynchronizationJob GetLocalSynchronizationJob(bool fullSynchronization, bool throwsExceptions)
        {
            if (string.IsNullOrEmpty(this.Host))
            {
                return null;
            }
            return new DiLandLocalSynchronizationJob(this, fullSynchronization, throwsExceptions);
        }

        public override Job GetOrderTransfererJob()
        {
            // No transfer job is produced in either branch; this is consistent with
            // SupportsOrderTransfer returning false.
            if (string.IsNullOrEmpty(this.Host))
            {
                return null;
            }
            return null;
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(DiLandOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new DiLandProcessOrderEnvelopeJob(orderEnvelopeKey, this.OrdersDirectory.FullName);
        }

        public override Job GetUpdateLocalProductsJob()
        {
            return new DiLandUpdateLocalProductsJob(this);
        }

        public bool IsConnectionAvailable()
        {
            Logger logger = LogManager.GetLogger(this, LoggerInformation.Debug);
            IEnumerable<string> candidateHosts = this.GetCandidateHosts();
            foreach (string host in candidateHosts)
            {
                try
                {
                    logger.Info("Check", LogParams.Add("Host", host), null);
                    // Each probe waits at most half a second, so the worst case is about 0.5 s per
                    // candidate; with Host plus two addresses that is about 1.5 s. Exceptions are
                    // logged and the next candidate is tried.
                    if (NetUtils.IsConnectionAvailable(host, this.Port, TimeSpan.FromSeconds(0.5)))
                    {
                        logger.Info("OK", null, null);
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    logger.Error(exception);
                }
            }
            return false;
        }

        public override bool ThereAreLocalUpdates()
        {
            bool result;
            // The cheap socket probe runs first, so no remoting call is attempted when no
            // candidate accepts connections.
            if (!this.IsConnectionAvailable())
            {
                result = false;
            }
            else
            {
                IDiLandServer server = this.GetDiLandServer();
                Guid key = server.GetLastSynchronizationKey();
                // An unchanged key since the last call in this process means no updates are
                // reported.
                if (DiLandOutputProfile.lastKey == key)
                {
                    result = false;
                }
                else
                {
                    // The key is recorded before the index is compared. A later call that sees the
                    // same key returns false, even if this call returned true.
                    DiLandOutputProfile.lastKey = key;
                    // This method only reads the file holding the last known index hash; it does
                    // not write it.
                    FileInfoEx localIndexHashFileInfo = this.LocalDirectory.GetChildFile("IndexHash.txt");
                    string remoteIndex = server.GetExportedDataIndex();
                    if (string.IsNullOrEmpty(remoteIndex))
                    {
                        result = false;
                    }
                    else
                    {
                        string remoteHash = remoteIndex.Hash();
                        // A missing local hash reads as null, which never equals a computed hash,
                        // so the result is true.
                        if (string.Equals(localIndexHashFileInfo.ReadAllTextOrDefault(null), remoteHash))
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        protected override void AddSupportedUploadProfileType(Action<Type> add)
        {
            base.AddSupportedUploadProfileType(add);
            // FTP upload profiles are supported in addition to the types added by the base class.
            add(typeof(FtpUploadProfile));
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(this.Host))
            {
                // Builds the localized mandatory-field message, using the localized label of the
                // Host field as its argument.
                add(LocManager.GetString("S_Texts_FieldIsMandatory", new object[] { LocManager.GetString("S_Config_OutputProfiles_DiLand_Host", new object[0]) }));
            }
        }

        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            return base.FormatEnvelopeNumber(candidateNumber);
        }

        private IEnumerable<string> GetCandidateHosts()
        {
            // Host is added first, so the name is always tried before any resolved address. If DNS
            // lookup fails, for example because Host is empty, only Host stays in the list.
            List<string> candidateHosts = new List<string>();
            candidateHosts.Add(this.Host);
            try
            {
                // Only IPv4 addresses are kept from the DNS entry.
                IPAddress[] hostAddresses = Array.FindAll<IPAddress>(Dns.GetHostEntry(this.Host).AddressList, (IPAddress a) => a.AddressFamily == AddressFamily.InterNetwork);
                IPAddress[] ipaddressArray = hostAddresses;
                for (int i = 0; i < ipaddressArray.Length; i++)
                {
                    IPAddress hostAddress = ipaddressArray[i];
                    candidateHosts.Add(hostAddress.ToString());
                }
            }
            catch (Exception exception)
            {
                Logger logger = LogManager.GetLogger(this, LoggerInformation.Debug);
                logger.Error("GetCandidateHosts", exception);
            }
            return candidateHosts;
        }

        private IDiLandServer GetDiLandServerByHost(string host)
        {
            // The URI points at the remote object published as AppServer on Port.
            // Activator.GetObject only builds the proxy; the server is first contacted on the
            // first call made through it.
            string uri = TcpChannelUriHelper.GetUri(host, this.Port, "AppServer");
            IDiLandServer server = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), uri);
            return server;
        }
    }
}
