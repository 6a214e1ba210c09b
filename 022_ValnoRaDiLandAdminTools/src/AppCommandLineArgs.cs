/*
 * Holds the named command-line values the admin tool reads: Command picks the action in
 * Program.Main, and the other strings feed that action's helper. The args array goes unchanged to
 * the CommandLineArgsBase constructor, which does the parsing.
 */
namespace ValnoRa.DiLand.AdminTools
{
    #region Using Directives

    using System.ComponentModel;

    using ValnoRa.Base.Configuration;
    #endregion Using Directives

    class AppCommandLineArgs : CommandLineArgsBase
    {
        public AppCommandLineArgs(string[] args) : base(args)
        {  
        }

        #region Load-time invoked Methods

        #region Load-time Properties

        #region Load-time Read-only Properties

        #endregion Load-time Read-only Properties

        #region Load-time Read / Write Properties

        /// <summary>
        /// Each property carries a DefaultValue of empty string as component-model metadata. Which
        /// properties matter depends on Command; for example, setnetworkdhcp reads only NIC, while
        /// copyto reads only Source and Destination.
        /// </summary>
        [DefaultValue("")]
        public string Command { get; set; }

        [DefaultValue("")]
        public string Destination { get; set; }

        [DefaultValue("")]
        public string Gateway { get; set; }

        [DefaultValue("")]
        public string IP { get; set; }

        [DefaultValue("")]
        public string NIC { get; set; }

        [DefaultValue("")]
        public string Password { get; set; }

        [DefaultValue("")]
        public string PrimaryDNS { get; set; }

        [DefaultValue("")]
        public string Source { get; set; }

        [DefaultValue("")]
        public string SSID { get; set; }

        [DefaultValue("")]
        public string SubnetMask { get; set; }

        #endregion Load-time Read / Write Properties

        #endregion Load-time Properties

        #endregion Load-time invoked Methods
    }
}
