// Stand-in for the photo printers' status library (CspStat, a device DLL that can't be had): the
// printer list is always empty, so no port is ever queried; the per-port calls answer "nothing".
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    public class CspStatApi
    {
        /// <summary>
        /// Fills portCount with port/model/unit triples and returns how many printers were found
        /// (null when the library does not answer). No printer is ever attached here.
        /// </summary>
        public int? GetPrinterPortNum(int[] portCount, int size) { return 0; }

        public string GetFirmwVersion(int port) { return null; }

        public int GetFreeBuffer(int port) { return 0; }

        public uint GetStatus(int port) { return 0; }

        public uint GetMiniLabTowerStatus(int port) { return 0; }

        public string GetCutPaper(int port) { return string.Empty; }

        public IxvonoMediaClass GetMediaClass(int port) { return IxvonoMediaClass.Unknown; }

        public IxvonoMediaSize GetMedia(int port) { return IxvonoMediaSize.VALNORA_UNKNOWN; }

        public int GetMediaCounter(int port) { return 0; }

        public string GetMediaLotNo(int port) { return null; }

        public string GetSerialNo(int port) { return null; }

        public int GetCounterH(int port) { return 0; }

        public int GetCounterL(int port) { return 0; }

        public int GetCounterMatte(int port) { return 0; }

        public int GetCounterP(int port) { return 0; }

        public int SetFirmwUpdateMode(int port) { return 0; }

        public int SetFirmwDataWrite(int port, string data) { return 0; }

        public int SetColorDataClear(int port) { return 0; }

        public int SetColorDataVersion(int port, string version) { return 0; }

        public int SetColorDataWrite(int port, byte[] data) { return 0; }
    }
}
