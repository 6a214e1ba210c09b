/*
 * Runs one administrative action per launch, chosen by the Command argument, then records that
 * action's string result in a text file next to the executable. The actions are starting a hosted
 * Wi-Fi network, setting a static or DHCP address through netsh, copying a file, and deactivating
 * a license online. Each helper returns empty text when it has nothing to report. An exception
 * that reaches Main is shown in a message box, and no result file is written for that run.
 */
namespace ValnoRa.DiLand.AdminTools
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;

    using Neurotec.Licensing;

    using WlanManager;

    class Program
    {
        /// <summary>
        /// Sends the contents of neuro.lic from the application folder to the licensing service.
        /// Any failure, such as a missing file, is returned as exception text instead of thrown, so
        /// it ends up in the result file.
        /// </summary>
        static string BioOnlineDeactivation()
        {
            try
            {
                string neurotecServerFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
                string nRLOnlineResponse = File.ReadAllText(neurotecServerFilePath);

                NLicense.DeactivateOnline(nRLOnlineResponse);

                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// The placeholders {win} and {sys} become the Windows and System folder paths, so
        /// "{sys}\a.dll" resolves inside the System folder. An existing target is overwritten, and
        /// copy errors propagate to Main.
        /// </summary>
        static string CopyTo(string source, string destination)
        {
            Func<string, string> resolveSpecialFolders = (str) =>
                {
                    str = str.Replace("{win}", Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                    str = str.Replace("{sys}", Environment.GetFolderPath(Environment.SpecialFolder.System));

                    return str;
                };

            File.Copy(resolveSpecialFolders(source), resolveSpecialFolders(destination), true);

            return string.Empty;
        }

        static string CreateAndStartWiFi(string ssid, string password)
        {
            // Create new Hosted Network Manager
            WlanHostedNetworkManager HostedManager = new WlanHostedNetworkManager();

            // Configure Hosted Network (FORCE to create new one)
            HostedManager.Config(true, ssid, password);

            // Start Hosted Network
            HostedManager.Start();

            // The manager's Reason text becomes the content of the result file.
            return HostedManager.Reason;

        }

        static void Main(string[] args)
        {
            try
            {
                string result = string.Empty;

                AppCommandLineArgs commandLineArgs = new AppCommandLineArgs(args);

                // Matching uses invariant lower case, so "CopyTo" and "COPYTO" select the same
                // action. An unknown command leaves the result empty.
                switch (commandLineArgs.Command.ToLower(CultureInfo.InvariantCulture))
                {
                    case "createandstartwifi":

                        result = CreateAndStartWiFi(commandLineArgs.SSID, commandLineArgs.Password);

                        break;

                    case "setnetwork":

                        result = SetNetwork(commandLineArgs.NIC, commandLineArgs.IP, commandLineArgs.SubnetMask, commandLineArgs.Gateway, commandLineArgs.PrimaryDNS);

                        break;

                    case "setnetworkdhcp":

                        result = SetNetworkDHCP(commandLineArgs.NIC);

                        break;

                    case "copyto":

                        result = CopyTo(commandLineArgs.Source, commandLineArgs.Destination);

                        break;

                    case "bioonlinedeactivation":

                        result = BioOnlineDeactivation();

                        break;
                }

                // The file is overwritten on every successful run, so it holds only the latest
                // result.
                string resultFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.DiLand.AdminTools.txt");

                File.WriteAllText(resultFilePath, result);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Removes every double quote, so a value placed inside the quoted netsh name cannot end
        /// that quoted section early. Null becomes empty.
        /// </summary>
        static string QuotedArgument(string value)
        {
            return value == null ? string.Empty : value.Replace("\"", string.Empty);
        }

        static string TokenArgument(string value)
        {
            return value == null ? string.Empty : string.Concat(QuotedArgument(value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        static string SetNetwork(string nic, string ip, string subnetMask, string gateway, string primaryDNS)
        {
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "netsh");

            Process.Start(new ProcessStartInfo(filename)
            {
                Arguments = string.Format("interface ip set address \"{0}\" static {1} {2} {3}", QuotedArgument(nic), TokenArgument(ip), TokenArgument(subnetMask), TokenArgument(gateway)),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }).WaitForExit();

            Process.Start(new ProcessStartInfo(filename)
            {
                Arguments = string.Format("interface ip set dns \"{0}\" static {1} Primary", QuotedArgument(nic), TokenArgument(primaryDNS)),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }).WaitForExit();

            return string.Empty;
        }

        /// <summary>
        /// Switches the address first and then the DNS servers back to DHCP, using the name= form
        /// of netsh.
        /// </summary>
        static string SetNetworkDHCP(string nic)
        {
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "netsh");

            Process.Start(new ProcessStartInfo(filename)
            {
                Arguments = string.Format("interface ip set address name=\"{0}\" dhcp", QuotedArgument(nic)),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }).WaitForExit();

            Process.Start(new ProcessStartInfo(filename)
            {
                Arguments = string.Format("interface ip set dnsservers name=\"{0}\" source=dhcp", QuotedArgument(nic)),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }).WaitForExit();

            return string.Empty;
        }
    }
}
