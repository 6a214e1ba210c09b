namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams
{
    using System.Collections.Generic;

    using Library.Domain;

    /// <summary>
    /// Rappresenta i parametri che possono essere specificati all'atto di esecuzione dell'azione
    /// di importazione delle foto di un evento.
    /// </summary>
    internal class ImportEventPhotosParams
    {
        /// <summary>
        /// Inizializza un nuovo oggetto della classe <see cref="ImportEventPhotosParams"/>.
        /// </summary>
        public ImportEventPhotosParams()
        {
            // Name and Group start empty rather than null so callers can read or compare them
            // without a null check. An empty Group means the photos are put in no group.
            this.Name = string.Empty;
            this.Group = string.Empty;
            // Tags has a private setter, so this is the only place the collection is created.
            // Callers add or remove tags on this instance instead of replacing it, and it is never
            // null. The products, frames, source directory and participation stay null until set,
            // so consumers must check them before use.
            this.Tags = new List<EventTag>();
        }

        /// <summary>
        /// Ottiene e imposta la cartella sorgente da cui leggere le foto da importare
        /// per l'evento.
        /// </summary>
        public string SourceDirectory { get; set; }

        /// <summary>
        /// Ottiene e imposta il prodotto (stampa) da utilizzare per le foto
        /// in formato orizzontale importate (larghezza maggiore o uguale all'altezza).
        /// </summary>
        public Product ProductForHorizontalPhotos { get; set; }

        /// <summary>
        /// Ottiene e imposta la cornice da utilizzare per le foto in formato orizzontale.
        /// </summary>
        public ProductFrame FrameForHorizontalPhotos { get; set; }

        /// <summary>
        /// Ottiene e imposta il prodotto da utilizzare per le foto in formato verticale importate 
        /// (altezza maggiore della larghezza).
        /// </summary>
        public Product ProductForVerticalPhotos { get; set; }

        /// <summary>
        /// Ottiene e imposta la cornice da utilizzare per le foto in formato verticale.
        /// </summary>
        public ProductFrame FrameForVerticalPhotos { get; set; }

        /// <summary>
        /// Ottiene e imposta l'eventuale gruppo in cui inserire le foto dell'evento.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Ottiene e imposta il nome dell'evento associato alle foto da importare.
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Ottiene e imposta le informazioni sulla partecipazione dell'evento.
        /// </summary>
        public EventPartecipation Partecipation { get; set; }
        
        /// <summary>
        /// Ottiene un elenco di <see cref="EventTag"/>
        /// da associare alle foto dell'evento che si sta importando.
        /// </summary>
        public ICollection<EventTag> Tags { get; private set; }
    }
}
