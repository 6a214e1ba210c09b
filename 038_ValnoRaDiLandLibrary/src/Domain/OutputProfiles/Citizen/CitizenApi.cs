using System;
using System.Text;
using ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// Calls into CsjCx2Sts.dll for the Citizen printers. A failed call (no DLL, no printer) gives
    /// null or the empty value instead of an exception.
    /// </summary>
    public class CitizenApi
    {
        /// <summary>
        /// Fills portNums with port/model pairs and returns the number of printers, or null when
        /// the status API does not answer.
        /// </summary>
        public int? GetPrinterPortNum(int[] portNums, int size)
        {
            int result = Call(() => CsjCx2StsNativeMethods.GetPrinterPortNum(portNums, size), -1);
            return result < 0 ? (int?)null : result;
        }

        public string GetFirmwVersion(int port)
        {
            return GetString(sb => CsjCx2StsNativeMethods.GetFirmwVersion(port, sb));
        }

        public string GetSerialNo(int port)
        {
            return GetString(sb => CsjCx2StsNativeMethods.GetSerialNo(port, sb));
        }

        public CitizenMediaSize GetMedia(int port)
        {
            int media = Call(() => CsjCx2StsNativeMethods.GetMedia(port, new StringBuilder(256)), (int)CitizenMediaSize.VALNORA_UNKNOWN);
            return Enum.IsDefined(typeof(CitizenMediaSize), media) ? (CitizenMediaSize)media : CitizenMediaSize.VALNORA_UNKNOWN;
        }

        public uint GetStatus(int port)
        {
            return Call(() => (uint)CsjCx2StsNativeMethods.GetStatus(port), CitizenConsts.STATUS_ERROR);
        }

        public int GetMediaCounter(int port)
        {
            return Call(() => CsjCx2StsNativeMethods.GetMediaCounter(port), 0);
        }

        public int GetCounterL(int port)
        {
            return Call(() => CsjCx2StsNativeMethods.GetCounterL(port), 0);
        }

        public int GetCounterMatte(int port)
        {
            return Call(() => CsjCx2StsNativeMethods.GetCounterMatte(port), 0);
        }

        public int GetMediaCounterH(int port)
        {
            return Call(() => CsjCx2StsNativeMethods.GetMediaCounterH(port), 0);
        }

        private static string GetString(Func<StringBuilder, int> call)
        {
            var sb = new StringBuilder(256);
            return Call(() => call(sb), -1) < 0 ? string.Empty : sb.ToString();
        }

        private static T Call<T>(Func<T> call, T onError)
        {
            try
            {
                return call();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return onError;
            }
        }
    }
}
