/*
 * Holds file-backed connection settings and builds the AppServer and DataStore URIs from one
 * chosen host, the Port value and a fixed service name.
 */
using System.ComponentModel;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain {
    public class ConnectionSettings : ValnoRa.Base.Configuration.FileSettingsBase {

        public ConnectionSettings(string path)
            : base(path, false)
        {
        }

        [DefaultValue("")]
        public string ConnectionString { get; set; }

        [DefaultValue("")]
        public string CustomServerHost { get; set; }

        [DefaultValue("")]
        public string DataEngine { get; set; }

        [DefaultValue(19200)]
        public int Port { get; set; }

        [DefaultValue("")]
        public string RepositoryId { get; set; }

        [DefaultValue("")]
        public string ServerHost { get; set; }

        [DefaultValue("")]
        public string SuggestedDataEngine { get; set; }

        public string GetAppServerUri() {
            // The host comes from GetServerHostToUse, so a non-empty CustomServerHost overrides
            // ServerHost here and in GetDataStoreUri.
            return TcpChannelUriHelper.GetUri(
                this.GetServerHostToUse(), this.Port, "AppServer");
        }

        public string GetDataStoreUri() {
            return TcpChannelUriHelper.GetUri(
                this.GetServerHostToUse(), this.Port, "DataStore");
        }

        private string GetServerHostToUse() {
            // Custom host "" and server host "srv01" give "srv01". If both are null or empty,
            // First throws InvalidOperationException, so both URI methods fail.
            return (new[] { this.CustomServerHost, this.ServerHost }).First(x => !string.IsNullOrEmpty(x));
        }
    }
}
