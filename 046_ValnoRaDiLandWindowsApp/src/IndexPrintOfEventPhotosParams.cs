/*
 * Holds the settings for printing index sheets of event photos: an enable switch, a grid of rows
 * and columns with horizontal and vertical spacing in millimetres, fill and orientation options,
 * header and caption fonts, and the output channel. Each setting carries a DomainFieldAttribute
 * with a caption and a field type. GetFields gives their order and Validate checks them. Only
 * Channel raises PropertyChanged, and only when its value really changes; the other
 * auto-properties change silently.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintOfEventPhotosParams : IValidable, ISessionProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// The session is stored exactly as given and exposed read-only through Session; it is not
        /// checked for null here.
        /// </summary>
        public IndexPrintOfEventPhotosParams(Session session)
        {
            this.Session = session;
        }

        [DomainFieldAttribute("Adatta la foto allo spazio del provino (FILL)", DomainFieldType.Boolean)]
        public bool ApplyFill { get; set; }

        [DomainFieldAttribute("Font didascalia", DomainFieldType.Font)]
        public string CaptionFont { get; set; }

        [DomainFieldAttribute("Canale di stampa", DomainFieldType.OutputProfileChannel)]
        public OutputProfileChannel Channel
        {
            get { return channel; }
            set
            {
                // Notifies only on a real change: assigning the same channel again, or null over
                // null, raises nothing.
                if (value != channel)
                {
                    channel = value;
                    OnPropertyChanged("Channel");
                }
            }
        }

        [DomainFieldAttribute("Colonne", DomainFieldType.Integer)]
        public int Columns { get; set; }

        [DomainFieldAttribute("Font intestazione", DomainFieldType.Font)]
        public string HeaderFont { get; set; }

        [DomainFieldAttribute("S_Config_Products_MultiPhoto_HorizontalSpacingInMm", DomainFieldType.Double)]
        public double HorizontalSpacingInMm { get; set; }

        [DomainFieldAttribute("Abilita la stampa dei provini", DomainFieldType.Boolean)]
        public bool IsEnabled { get; set; }

        [DomainFieldAttribute("S_Config_Products_MultiPhoto_KeepImageOrientation", DomainFieldType.Boolean)]
        public bool KeepImageOrientation { get; set; }

        [DomainFieldAttribute("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation { get; set; }

        [DomainFieldAttribute("Righe", DomainFieldType.Integer)]
        public int Rows { get; set; }

        public Session Session { get; private set; }

        /// <summary>
        /// Commas separate entries and a plus joins several names within one entry. That gives
        /// eight entries naming the twelve attributed properties of this class, each spelled
        /// exactly as its property.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,Orientation+Rows+Columns,HorizontalSpacingInMm+VerticalSpacingInMm,UsePreparedFile,ApplyFill,KeepImageOrientation,HeaderFont+CaptionFont,Channel";
        }

        [DomainFieldAttribute("Stampa il file con le modifiche applicate (più lento)", DomainFieldType.Boolean)]
        public bool UsePreparedFile { get; set; }

        [DomainFieldAttribute("S_Config_Products_MultiPhoto_VerticalSpacingInMm", DomainFieldType.Double)]
        public double VerticalSpacingInMm { get; set; }

        /// <summary>
        /// Returns an empty list when everything is valid. The channel is required only while
        /// printing is enabled; with IsEnabled false nothing is checked, so a null Channel passes.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            if (IsEnabled)
            {
                if (Channel == null)
                    errors.Add("Il canale di stampa è obbligatorio!");

            }
            return errors;
        }
        /// <summary>
        /// Lock-free subscription: it reads the current handler chain, builds a new combined
        /// delegate and swaps it in with CompareExchange only if the field still holds what was
        /// read. If another thread changed the field in between, the returned value differs from
        /// the expected one and the loop retries on the newer chain, so no concurrent subscription
        /// is lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var handlerPropertyChanged = this.propertyChanged;
                PropertyChangedEventHandler expectedHandlerPropertyChanged;
                do
                {
                    expectedHandlerPropertyChanged = handlerPropertyChanged;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)global::System.Delegate.Combine(expectedHandlerPropertyChanged, value);
                    handlerPropertyChanged = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, combined, expectedHandlerPropertyChanged);
                }
                while (handlerPropertyChanged != expectedHandlerPropertyChanged);
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
            // added leaves the chain unchanged.
            remove
            {
                var handlerPropertyChanged = this.propertyChanged;
                PropertyChangedEventHandler expectedHandlerPropertyChanged;
                do
                {
                    expectedHandlerPropertyChanged = handlerPropertyChanged;
                    PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)global::System.Delegate.Remove(expectedHandlerPropertyChanged, value);
                    handlerPropertyChanged = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, remaining, expectedHandlerPropertyChanged);
                }
                while (handlerPropertyChanged != expectedHandlerPropertyChanged);
            }
        }
        /// <summary>
        /// Sender is this, and the arguments carry the changed property name, which listeners
        /// compare against property names.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            ValnoRa.Base.Utils.DelegateUtils.Invoke(this.propertyChanged, new object[]
            {
				this,
				new PropertyChangedEventArgs(propertyName)
            });
        }

        /// <summary>
        /// Backing store for Channel, compared in its setter to suppress redundant notifications.
        /// </summary>
        private OutputProfileChannel channel;
        /// <summary>
        /// Head of the PropertyChanged handler chain; null while nobody is subscribed, and replaced
        /// as a whole by the add and remove loops.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
    }
}
