using SDK_HP;
using System;
using System.Collections.Generic;
using System.Threading;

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
            // Lazy keeps the first successful result. A query that throws is retried on next access.
            Printers = new Lazy<ICollection<SDK_HP.HpApi.PrinterInfo>>(() =>
            {
                return api.GetPrinterInfos();
            }, LazyThreadSafetyMode.PublicationOnly);
        }
    }
}
