/*
 * Plain holder for a wireless network's SSID and password.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    public class WiFiDetails
    {
        public string Password { get; set; }
        public string SSID { get; set; }
    }
}
