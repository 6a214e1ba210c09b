/*
 * Carries command-line options as typed properties with declared defaults of false and zero, and
 * hands the raw argument array to the base constructor unchanged.
 */
namespace ValnoRa.DiLand.WindowsApp {
  public class AppCommandLineArgs : ValnoRa.Base.Configuration.CommandLineArgsBase {
    public AppCommandLineArgs(string[] args) : base(args) { }

    [System.ComponentModel.DefaultValue(false)]
    public bool DebugMode { get; set; }

    [System.ComponentModel.DefaultValue(0)]
    public int WindowHeight { get; set; }

    [System.ComponentModel.DefaultValue(0)]
    public int WindowWidth { get; set; }
    
  }

}
