/*
 * Holds a Wi-Fi SSID and password, with no validation or change notification.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    public class WiFiDetails
    {
        public string Password { get; set; }
        public string SSID { get; set; }
    }
}
