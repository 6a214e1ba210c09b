namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams
{
    using Library.Domain;

    /// <summary>
    /// Rappresenta le informazioni necessarie da specificare
    /// per esportare le immagini relative ad un evento fotografico.
    /// </summary>
    internal class ExportEventPhotosParams
    {
        /// <summary>
        /// Ottiene e imposta un valore che indica se applicare o meno le correzioni
        /// alle foto originali prima della loro esportazione.
        /// </summary>
        public bool ApplyCorrections { get; set; }

        /// <summary>
        /// Ottiene e imposta la modalità di ritaglio delle foto.
        /// </summary>
        public ExportEventPhotoCropMode CropMode { get; set; }

        /// <summary>
        /// Ottiene e imposta la deirectory di destinazione delle foto da esportare.
        /// </summary>
        public string DestinationDirectory { get; set; }

        /// <summary>
        /// Ottiene e imposta la struttura da usare per la scrittura delle immagini sul
        /// disco di destinazione.
        /// </summary>
        public ExportEventDrariNooryStructure DirectoryStructure { get; set; }

        /// <summary>
        /// Ottiene e imposta la dimensione massima da assegnare ad ogni immagine
        /// che viene esportata.
        /// </summary>
        public int MaxSize { get; set; }
    }
}
