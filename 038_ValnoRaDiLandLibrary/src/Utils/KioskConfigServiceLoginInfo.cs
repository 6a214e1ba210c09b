namespace ValnoRa.DiLand.Library.Utils
{
    /// <summary>
    /// The account a configuration is published with on the kiosk configuration service.
    /// </summary>
    public class KioskConfigServiceLoginInfo
    {
        public string CustomerKey { get; set; }

        public string Password { get; set; }

        public string Software { get; set; }

        public string Username { get; set; }
    }
}
