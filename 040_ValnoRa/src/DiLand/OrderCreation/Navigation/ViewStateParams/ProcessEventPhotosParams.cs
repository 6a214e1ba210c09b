namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams
{
    using Library.Domain;

    /// <summary>
    /// Raggruppa le informazioni richieste per effettuare il processing di tutte le immagini
    /// relative ad un evento.
    /// </summary>
    internal class ProcessEventPhotosParams
    {
        /// <summary>
        /// Ottiene e imposta il prodotto utilizzato per la stampa delle foto dell'evento fotografico.
        /// </summary>
        public Product Product { get; set; }
    }
}
