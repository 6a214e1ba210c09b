/*
 * Declares the kiosk's connectivity contract: switching Wi-Fi and Bluetooth on and off, and
 * getting or setting the machine, Bluetooth and Wi-Fi network names.
 */
namespace LanleDor
{
    public interface IConnectivityService
    {
        void StartWifi();
        void StopWifi();
        void StartBluetooth();
        void StopBluetooth();

        void SetMachineName(string machineName);
        void SetBluetoothNetworkName(string networkName);
        void SetWifiNetworkName(string networkName);

        string GetMachineName();
        string GetBluetoothNetworkName();
        string GetWifiNetworkName();

        /// <summary>
        /// Only this setter returns a bool; the enum offers None, Lan or Modem3G.
        /// </summary>
        bool SetNetworkConnectionType(ENetworkConnectionType connectionType);
        ENetworkConnectionType GetNetworkConnectionType();
    }
}
