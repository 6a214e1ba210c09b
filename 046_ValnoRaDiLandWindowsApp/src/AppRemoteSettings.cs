/*
 * Settings object built from a path, exposing a single date-time value.
 */
using ValnoRa.Base.Configuration;
using System;

namespace ValnoRa.DiLand.WindowsApp
{
    public class AppRemoteSettings : FileSettingsBase
    {
        public AppRemoteSettings(string path) : base(path, true) { }


        /// <summary>
        /// Starts as default(DateTime) unless something assigns it.
        /// </summary>
        public DateTime UpdatesExpirationDate { get; set;}
    }
}
