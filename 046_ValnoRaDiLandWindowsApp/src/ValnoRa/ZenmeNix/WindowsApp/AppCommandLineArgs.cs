using System;
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.ZenmeNix.WindowsApp
{
  /// <summary>
  /// Command line arguments used by the UI
  /// </summary>
  public class AppCommandLineArgs : CommandLineArgsBase
  {
    /// <summary>
    /// Argument constructor.
    /// </summary>
    /// <param name="args">Arguments array, can be <b>null</b>.</param>
    public AppCommandLineArgs(string[] args) : base(args) { }
    /// <summary>
    /// Turns DebugMode on.
    /// Optional. Default is <b>false</b>.
    /// </summary>
    [DefaultValue(false)]
    public Boolean DebugMode { get; set; }
    /// <summary>
    /// Turns Minimized on.
    /// Optional. Default is <b>false</b>.
    /// </summary>
    [DefaultValue(false)]
    public Boolean Minimized { get; set; }
    /// <summary>
    /// Define the window height.
    /// Optional. Default is <b>0</b>.
    /// </summary>
    [DefaultValue(0)]
    public Int32 WindowHeight { get; set; }
    /// <summary>
    /// Define the window width.
    /// Optional. Default is <b>0</b>.
    /// </summary>
    [DefaultValue(0)]
    public Int32 WindowWidth { get; set; }
  }
}
