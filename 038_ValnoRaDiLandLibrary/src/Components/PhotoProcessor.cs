using System;
using ValnoRa.Base.Workers;
using DevExpress.Xpo;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Builds preview files for event photos, running up to one photo per processor core.
    /// </summary>
    internal class PhotoProcessor : AsyncProcessor<EventPhoto>
    {
        /// <summary>
        /// Rappresenta i valori standard che vengono utilizzati per la priorità di elaborazione delle operazioni di prelettura
        /// </summary>
        public static class Priorities
        {
            /// <summary>
            /// Priorità impostata quando si effettua la prelettura delle foto di un evento diventato "corrente"
            /// </summary>
            public const int CurrentEventUpdatePreview = 1;
            /// <summary>
            /// Priorità impostata quando si effettua la prelettura delle foto di un evento diventato "non corrente"
            /// </summary>
            public const int NonCurrentEventUpdatePreview = 0;
            /// <summary>
            /// Priorità standard per la normale prelettura delle foto
            /// </summary>
            public const int NormalLoad = 2;
            /// <summary>
            /// Priorità impostata per la prelettura di fotografie "urgenti" richiesta dal controllo di anteprima
            /// </summary>
            public const int PriorityLoad = 3;
        }

        private readonly int heightInPixel;
        private readonly int widthInPixel;

        public PhotoProcessor(int widthInPixel, int heightInPixel)
            : base(Environment.ProcessorCount)
        {
            this.widthInPixel = widthInPixel;
            this.heightInPixel = heightInPixel;
        }

        /// <summary>
        /// Photos with no acquisition or no event are skipped silently, so a bad entry does not
        /// stop the queue.
        /// </summary>
        protected override void Process(EventPhoto item)
        {
            if (item == null || item.PhotoAcquisition == null || item.PhotoAcquisition.Event == null)
            {
                return;
            }

            item.UpdatePreviewFiles(widthInPixel, heightInPixel);
        }
    }
}
