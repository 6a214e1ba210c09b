/*
 * Works out a display diagonal in inches from WMI monitor parameters and caches it in a static
 * field for later calls. Failures are logged, and a fixed fallback is stored when no usable size
 * is found.
 */
using System;
using System.Management;

using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Helpers
{
    public static class GetDisplayDiagonalHelper
    {
        /// <summary>
        /// Zero means not yet computed; any positive value is returned directly.
        /// </summary>
        private static double diagonal = 0.0;
        
        /// <summary>
        /// Gets the diagonal size of the primary display, in inches.
        /// </summary>
        /// <returns>The diagonal size of the primary display, in inches.</returns>
        public static double GetDisplayDiagonal()
        {
            if (GetDisplayDiagonalHelper.diagonal > 0.0)
                return GetDisplayDiagonalHelper.diagonal;
            try
            {
                string scope = "\\root\\wmi";
                string queryString = "SELECT * FROM WmiMonitorBasicDisplayParams";
                using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(scope, queryString))
                {
                    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                    {

                        // WMI reports sizes in centimetres, so dividing by 2.54 gives inches: 53
                        // cm by 30 cm gives 20.87 by 11.81 in, a diagonal of about 23.98. Across
                        // several monitors the largest diagonal is kept.
                        double width = (double)(byte)managementObject["MaxHorizontalImageSize"] / 2.54;
                        double height = (double)(byte)managementObject["MaxVerticalImageSize"] / 2.54;
                        if (width > 0.0 && height > 0.0)
                            GetDisplayDiagonalHelper.diagonal = Math.Max(GetDisplayDiagonalHelper.diagonal, Math.Sqrt(width * width + height * height));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error(ex);
            }
            // When the query failed or gave no positive sizes, 99.0 is stored, so later calls
            // return it without querying WMI again.
            if (GetDisplayDiagonalHelper.diagonal == 0.0)
                GetDisplayDiagonalHelper.diagonal = 99.0;
            return GetDisplayDiagonalHelper.diagonal;
        }
    }
}
