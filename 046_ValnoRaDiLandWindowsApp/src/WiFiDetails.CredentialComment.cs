/*
 * Holds a WiFi network name and its password as plain strings.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    public class WiFiDetails
    {
        #region Properties

        public string Password { get; set; }

        public string SSID { get; set; }

        #endregion
    }
}
