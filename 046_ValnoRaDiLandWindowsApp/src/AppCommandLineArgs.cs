namespace ValnoRa.DiLand.WindowsApp
{
    using System.ComponentModel;
    using System.ServiceProcess;

    using ValnoRa.Base.Configuration;

    /// <summary>
    /// Startup switches for the desktop client. The DefaultValue attributes are only descriptive
    /// metadata: the properties start as false and 0 because those are the C# defaults for bool and
    /// int. Changing an attribute value alone would not change what a property holds when no
    /// argument sets it.
    /// </summary>
    public class AppCommandLineArgs : CommandLineArgsBase
    {
        /// <summary>
        /// Inits the specified args.
        /// </summary>
        /// <param name="args">The args.</param>
        public AppCommandLineArgs(string[] args)
            : base(args)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether [debug mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [debug mode]; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(false)]
        public bool DebugMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [minimized].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [minimized]; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(false)]
        public bool Minimized { get; set; }

        /// <summary>
        /// Gets or sets the Height of the window.
        /// </summary>
        /// <value>
        /// The height of the window.
        /// </value>
        [DefaultValue(0)]
        public int WindowHeight { get; set; }

        /// <summary>
        /// Gets or sets the width of the window.
        /// </summary>
        /// <value>
        /// The width of the window.
        /// </value>
        [DefaultValue(0)]
        public int WindowWidth { get; set; }
    }
}
