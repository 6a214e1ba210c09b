/*
 * Holds the worker's command-line options: the raw args go to the base class, and each string
 * property is marked with an empty-string default.
 */
using System.ComponentModel;

using ValnoRa.Base.Configuration;

namespace ValnoRa.SDSystem.Worker
{
    public class AppCommandLineArgs : CommandLineArgsBase
    {
        public AppCommandLineArgs(string[] args)
            : base(args)
        { }

        [DefaultValue("")]
        public string Action { get; set; }

        [DefaultValue("")]
        public string Destination { get; set; }

        [DefaultValue("")]
        public string Program { get; set; }

        [DefaultValue("")]
        public string SpecificConfiguration { get; set; }
    }
}
