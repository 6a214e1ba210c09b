/*
 * Holds the index print configuration: enable flag, mode, product channel, page price and fixed
 * fee, grid size, header, logo, image label and photo thresholds. Besides validation and the
 * ordered field list from GetFields, it implements IDomainFieldsController, so each field's
 * visibility is derived from the current IsEnabled and Mode values. Assigning either of those two
 * raises FieldsChanged, while assigning IndexPrintProductChannel raises PropertyChanged; the
 * remaining auto-properties raise nothing. The Session passed to the constructor is kept and
 * exposed read-only.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintParams : IValidable, ISessionProvider, INotifyPropertyChanged, IDomainFieldsController
    {
        public IndexPrintParams(Session session)
        {
            this.Session = session;
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as PropertyChanged. It retries until no other thread
        /// has replaced the handler chain between the read and the swap, so concurrent
        /// subscriptions are never dropped.
        /// </summary>
        public event EventHandler FieldsChanged
        {
            add
            {
                var handler = this.fieldsChanged;
                EventHandler expectedHandler;
                do
                {
                    expectedHandler = handler;
                    EventHandler combined = (EventHandler)global::System.Delegate.Combine(expectedHandler, value);
                    handler = global::System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.fieldsChanged, combined, expectedHandler);
                }
                while (handler != expectedHandler);
            }
            remove
            {
                var handler = this.fieldsChanged;
                EventHandler expectedHandler;
                do
                {
                    expectedHandler = handler;
                    EventHandler remaining = (EventHandler)global::System.Delegate.Remove(expectedHandler, value);
                    handler = global::System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.fieldsChanged, remaining, expectedHandler);
                }
                while (handler != expectedHandler);
            }
        }
        /// <summary>
        /// Identical retry loop over the propertyChanged field, independent of the fieldsChanged
        /// chain.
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

        [DomainFieldAttribute("S_Config_IndexPrintParams_Columns", DomainFieldType.Integer)]
        public int Columns { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_FixFee", DomainFieldType.Decimal)]
        public decimal FixFee { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_Header", "S_Config_IndexPrintParams_Header_Help", DomainFieldType.String)]
        public string Header { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_ImageLabel", "S_Config_IndexPrintParams_ImageLabel_Help", DomainFieldType.IndexPrintImageLabel)]
        public IndexPrintImageLabel ImageLabel { get; set; }

        [DomainFieldAttribute("S_Config_OutputProfiles_Format", DomainFieldType.OutputProfileFormat)]
        public OutputProfileChannel IndexPrintProductChannel
        {
            get
            {
                return this.indexPrintProductChannel;
            }
            // Notifies on every assignment, even when the same channel is set again, because no
            // comparison is made first.
            set
            {
                this.indexPrintProductChannel = value;
                this.OnPropertyChanged("IndexPrintProductChannel");
            }
        }

        [DomainFieldAttribute("S_Config_IndexPrintParams_IsEnabled", "S_Config_IndexPrintParams_IsEnabled_Help", DomainFieldType.Boolean)]
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            // Raises FieldsChanged rather than PropertyChanged, because IsFieldVisible answers
            // differently for every other field once this flag flips. It fires even when the value
            // is unchanged.
            set
            {
                this.isEnabled = value;
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_IndexPrintParams_Logo", "S_Config_IndexPrintParams_Logo_Help", DomainFieldType.FileName)]
        public string Logo { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_MaxSizeInMm", "S_Config_IndexPrintParams_MaxSizeInMm_Help", DomainFieldType.Integer)]
        public int MaxSizeInMm { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_MinNoOfPhotos", "S_Config_IndexPrintParams_MinNoOfPhotos_Help", DomainFieldType.Integer)]
        public int MinNoOfPhotos { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_Mode", DomainFieldType.IndexPrintMode, ImplementationDate = "2019-01")]
        public IndexPrintMode Mode
        {
            get
            {
                return this.mode;
            }
            // Mode decides whether IsFieldVisible shows the channel and price fields or the photo
            // threshold fields, so every assignment raises FieldsChanged.
            set
            {
                this.mode = value;
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_ProductPrices_Price", DomainFieldType.Decimal)]
        public decimal PricePerPage { get; set; }

        [DomainFieldAttribute("S_Config_IndexPrintParams_Rows", DomainFieldType.Integer)]
        public int Rows { get; set; }

        public Session Session { get; private set; }

        /// <summary>
        /// Eleven entries with Rows+Columns joined by a plus, naming all twelve attributed
        /// properties. These same names are the strings IsFieldVisible switches on.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,Mode,IndexPrintProductChannel,PricePerPage,FixFee,Rows+Columns,Header,Logo,ImageLabel,MinNoOfPhotos,MaxSizeInMm";
        }

        /// <summary>
        /// Explicit implementation, callable only through an IDomainFieldsController reference.
        /// IsEnabled is always visible, so the feature can be switched back on; when disabled,
        /// every other field is hidden. When enabled, channel and price show only in OnFixedProduct
        /// mode, the photo thresholds only in OnSameProduct mode, and all other fields show.
        /// </summary>
        bool IDomainFieldsController.IsFieldVisible(string field)
        {
            if (field == "IsEnabled")
                return true;

            if (!this.isEnabled)
                return false;

            switch (field)
            {
                case "IndexPrintProductChannel":
                case "PricePerPage":
                    return Mode == IndexPrintMode.OnFixedProduct;
                case "MinNoOfPhotos":
                case "MaxSizeInMm":
                    return Mode == IndexPrintMode.OnSameProduct;
                // Here isEnabled is already known to be true, so this branch always returns true.
                // Example: enabled with Mode OnSameProduct gives PricePerPage false, MinNoOfPhotos
                // true and Header true.
                default:
                    return this.isEnabled;
            }
        }

        /// <summary>
        /// Unlike visibility, these checks run whether or not the feature is enabled. Example: Rows
        /// 0 and Columns 4, with Mode OnFixedProduct and no channel, yields both error strings.
        /// Rows 2 and Columns 3 in a mode other than OnFixedProduct yields an empty list.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();

            if (Rows <= 0 || Columns <= 0)
            {
                errors.Add("S_Config_IndexPrintParams_RowsAndColumnsAreNotValid");
            }

            if (Mode == IndexPrintMode.OnFixedProduct)
            {
                if (IndexPrintProductChannel == null)
                {
                    errors.Add("S_Config_IndexPrintParams_IndexPrintProductChannelIsMandatory");
                }
            }

            return errors;
        }

        /// <summary>
        /// Protected, so derived classes can also signal that field visibility may have changed;
        /// the sender is this and the arguments are EventArgs.Empty.
        /// </summary>
        protected void OnFieldsChanged()
        {
            ValnoRa.Base.Utils.DelegateUtils.Invoke(this.fieldsChanged, new object[]
            {
                this,
                EventArgs.Empty
            });
        }

        private void OnPropertyChanged(string propertyName)
        {
            ValnoRa.Base.Utils.DelegateUtils.Invoke(this.propertyChanged, new object[]
            {
                this,
                new PropertyChangedEventArgs(propertyName)
            });
        }

        /// <summary>
        /// Backing fields for the properties with custom setters; IsFieldVisible reads isEnabled
        /// directly and mode through the Mode property.
        /// </summary>
        private OutputProfileChannel indexPrintProductChannel;
        private bool isEnabled;
        private IndexPrintMode mode;
        /// <summary>
        /// Handler chains for the two events, swapped atomically by their add and remove accessors
        /// and null while nobody is subscribed.
        /// </summary>
        private EventHandler fieldsChanged;
        private PropertyChangedEventHandler propertyChanged;
    }
}
