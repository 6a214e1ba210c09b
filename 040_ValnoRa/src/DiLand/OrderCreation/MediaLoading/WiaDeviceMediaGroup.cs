using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Libraries;
using WIA;
using ValnoRa.DiLand.WindowsApp.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Raccolta di media da una fotocamera digitale.
    /// </summary>
    class WiaDeviceMediaGroup : MediaGroup
    {
        #region Private properties

        /// <summary>
        /// Ottiene l'identificativo del device.
        /// </summary>
        private readonly string deviceID;

        /// <summary>
        /// Ottiene il file order di riferimento.
        /// </summary>
        private readonly Order order;

        /// <summary>
        /// Ottiene il nome della raccolta media.
        /// </summary>
        private string name;

        #endregion

        /// <summary>
        /// Inizializza la raccolta media.
        /// </summary>
        /// <param name="order">Ordine di riferimento.</param>
        /// <param name="deviceID">Identificativo del device.</param>
        public WiaDeviceMediaGroup(Order order, string deviceID) : base(null)
        {
            this.order = order;
            this.deviceID = deviceID;
            this.name = string.Empty;
        }

        /// <summary>
        /// Ottiene il nome della raccolta.
        /// </summary>
        public override string Name
        {
            // Stays empty until the items have been enumerated, because the device name is read
            // only then.
            get { return this.name; }
        }

        /// <summary>
        /// Crea il controllo per la raccolta.
        /// </summary>
        /// <returns>Instaza del controllo realizzata.</returns>
        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        /// <summary>
        /// Enumera Media contenuti
        /// </summary>
        /// <returns>Media contenuti nel controllo</returns>
        protected override IEnumerable<MediaItem> EnumItems()
        {
            // Lista estensioni ammesse
            string[] validExtensions = { "JPG", "PNG" };

            // Inizializza il device
            Device device = null;
            WiaManager wia = new WiaManager();

            // Up to four connection attempts; a failure is logged and the next attempt follows, so
            // nothing is thrown from this loop.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    // The three-second wait comes before every attempt, including the first, so
                    // enumeration takes at least three seconds and up to twelve when all four
                    // attempts run.
                    System.Threading.Thread.Sleep(3000);
                    DeviceInfo devInfo = wia.GetDeviceInfo(this.deviceID);
                    device = devInfo.Connect();
                    // A connection that reports no items is not accepted yet: the loop tries
                    // again, and only a device with at least one item ends it early.
                    if(device.Items.Count > 0)
                    {
                        break;
                    }
                }
                catch (System.Exception ex)
                {
                    // Aggiunge l'errore al log
                    LogManager.GetLogger(this).Error(ex);
                }
            }
            
            // Nessun device connesso: non ci sono foto da restituire
            if (device == null)
            {
                yield break;
            }

            // Si predispone per restituire le foto
            this.name = device.GetName();

            // Crea la lista da filtrare ed ordinare
            List<Item> items = new List<Item>();

            // Effettua l'enumerazione degli items
            foreach (Item item in device.Items)
            {
                // Stays null when reading the extension throws, so that item is left out instead
                // of ending the enumeration.
                string itemType = null;

                try
                {
                    itemType = item.GetFilenameExtension();
                }
                catch
                {
                    // Nel caso di errore non fa nulla
                }

                // Controlla che la foto sia del formato ammesso
                if (!string.IsNullOrEmpty(itemType) && validExtensions.Contains(itemType.ToUpper()))
                {
                    // The match ignores case because the extension is upper-cased first, so "jpg"
                    // and "Png" are both accepted.
                    items.Add(item);
                }
            }

            // Restituisce le foto del device in ordine alfabetico
            foreach (Item item in items.OrderBy(x => x.GetName()))
            {
                // Aggiunge l'elemento
                yield return new WiaDeviceItemPhotoItem(this.order, item, this);
            }
        }
    }
}
