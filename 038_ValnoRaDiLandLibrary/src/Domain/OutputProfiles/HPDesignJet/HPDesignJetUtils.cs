using SDK_HP;
using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet
{
    /// <summary>
    /// Holds the HP SDK printer list, queried on first access.
    /// </summary>
    public static class HPDesignJetUtils
    {
        public readonly static Lazy<ICollection<SDK_HP.HpApi.PrinterInfo>> Printers;

        static HPDesignJetUtils()
        {
            HpApi api = new HpApi();
            // Lazy runs the query only once. A query that throws is cached as well.
            Printers = new Lazy<ICollection<SDK_HP.HpApi.PrinterInfo>>(() =>
            {
                return api.GetPrinterInfos();
            });
        }
    }
}
