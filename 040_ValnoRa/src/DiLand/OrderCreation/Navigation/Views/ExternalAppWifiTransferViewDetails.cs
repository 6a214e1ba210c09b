/*
 * Holds the data shown by the Wi-Fi transfer view: app and store branding, the target OS, the
 * kiosk id and the Wi-Fi network's SSID and password.
 */
using ValnoRa.Base;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ExternalAppWifiTransferViewDetails
    {
        public BitmapSource AppLogo { get; set; }

        public string AppName { get; set; }

        public BitmapSource AppQRCode { get; set; }

        public string KioskID { get; set; }

        /// <summary>
        /// The view compares this exactly with "Android" and "Apple" to choose its visible sections
        /// and wording.
        /// </summary>
        public string OS { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Hides the password row whenever StringUtils.HasContent reports that Password has no
        /// content.
        /// </summary>
        public Visibility PasswordVisibility
        {
            get
            {
                if (StringUtils.HasContent(Password))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string SSID { get; set; }

        public string Store { get; set; }

        public BitmapSource StoreIcon { get; set; }

        public BitmapSource StoreLogo { get; set; }
    }
}
