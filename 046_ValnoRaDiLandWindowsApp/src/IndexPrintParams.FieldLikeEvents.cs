/*
 * Holds the settings for index prints. Setting IsEnabled or Mode raises FieldsChanged so that a
 * listener asks IsFieldVisible again, while setting IndexPrintProductChannel raises
 * PropertyChanged. IsFieldVisible always shows IsEnabled and hides every other field while
 * printing is disabled. When printing is enabled, Mode decides which of four mode-specific fields
 * appear. Validate checks rows, columns and the Computed-mode channel whatever IsEnabled holds.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.ComponentModel;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintParams : IValidable, ISessionProvider, INotifyPropertyChanged, IDomainFieldsController
    {
        #region Public Constructors
        public IndexPrintParams(Session session)
        {
            Session = session;
        }
        #endregion

        #region Events
        public event EventHandler FieldsChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        #region Columns
        [DomainField("S_Config_IndexPrintParams_Columns", DomainFieldType.Int32)]
        public int Columns { get; set; }
        #endregion Columns

        [DomainField("S_Config_IndexPrintParams_FixFee", DomainFieldType.Currency)]
        public decimal FixFee { get; set; }

        #region Header
        [DomainField("S_Config_IndexPrintParams_Header", "S_Config_IndexPrintParams_Header_Help", DomainFieldType.String)]
        public string Header { get; set; }
        #endregion

        #region ImageLabel
        [DomainField("S_Config_IndexPrintParams_ImageLabel", "S_Config_IndexPrintParams_ImageLabel_Help", DomainFieldType.IndexPrintImageLabel)]
        public IndexPrintImageLabel ImageLabel { get; set; }
        #endregion

        #region IndexPrintProductChannel
        /// <summary>
        /// Backing field, so that the setter can raise PropertyChanged.
        /// </summary>
        private OutputProfileChannel indexPrintProductChannel;
        [DomainField("S_Config_OutputProfiles_Format", DomainFieldType.OutputProfileChannelFormat)]
        public OutputProfileChannel IndexPrintProductChannel 
        {
            get  { return indexPrintProductChannel; }
            set   
            {
                // Notifies on every assignment, even when the same channel is assigned again.
                indexPrintProductChannel = value;
                OnPropertyChanged("IndexPrintProductChannel");
            }
        }
        #endregion IndexPrintProductChannel

        #region Logo
        [DomainField("S_Config_IndexPrintParams_Logo", "S_Config_IndexPrintParams_Logo_Help", DomainFieldType.FilePath)]
        public string Logo { get; set; }
        #endregion

        #region MaxSizeInMm
        [DomainField("S_Config_IndexPrintParams_MaxSizeInMm", "S_Config_IndexPrintParams_MaxSizeInMm_Help", DomainFieldType.Int32)]
        public int MaxSizeInMm { get; set; }
        #endregion

        #region MinNoOfPhotos
        [DomainField("S_Config_IndexPrintParams_MinNoOfPhotos", "S_Config_IndexPrintParams_MinNoOfPhotos_Help", DomainFieldType.Int32)]
        public int MinNoOfPhotos { get; set; }
        #endregion

        #region Mode
        private IndexPrintMode mode;
        [DomainField("S_Config_IndexPrintParams_Mode", DomainFieldType.XpgoEnum, ImplementationDate = "2019-01")]
        public IndexPrintMode Mode
        {
            get { return mode; }
            set
            {
                // A new mode changes which of the channel, price, photo-count and size fields are
                // visible, so listeners are told to refresh.
                mode = value;
                OnFieldsChanged();
            }
        }
        #endregion

        #region PricePerPage
        [DomainField("S_Config_ProductPrices_Price", DomainFieldType.Currency)]
        public decimal PricePerPage { get; set; }
        #endregion

        #region Rows
        [DomainField("S_Config_IndexPrintParams_Rows", DomainFieldType.Int32)]
        public int Rows { get; set; }
        #endregion Rows

        #region IsEnabled
        private bool isEnabled;
        [DomainField("S_Config_IndexPrintParams_IsEnabled", "S_Config_IndexPrintParams_IsEnabled_Help", DomainFieldType.Bool)]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set 
            { 
                // Turning printing on or off shows or hides every field except IsEnabled.
                isEnabled = value;
                OnFieldsChanged();
            }
        }
        #endregion IsEnabled

        #region Session
        public Session Session { get; private set; }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Covers all twelve DomainField properties. Rows and Columns share one entry, joined by
        /// '+'.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,Mode,IndexPrintProductChannel,PricePerPage,FixFee,Rows+Columns,Header,Logo,ImageLabel,MinNoOfPhotos,MaxSizeInMm";
        }

        #region IDomainFieldController Members
        /// <summary>
        /// An explicit interface implementation, so it can be called only through an
        /// IDomainFieldsController reference. It reads the isEnabled field directly.
        /// </summary>
        bool IDomainFieldsController.IsFieldVisible(string field)
        {
            if (field == "IsEnabled")
            {
                return true;
            }

            // Once printing is disabled, every other field is hidden.
            if (!isEnabled)
            {
                return false;
            }

            string str;
            // A null field name skips the switch and falls to the final return.
            if ((str = field) != null)
            {
                switch (str)
                {
                    case "IndexPrintProductChannel":
                    case "PricePerPage":
                        // For example, with Mode set to Image, the channel and price fields are
                        // hidden while MinNoOfPhotos and MaxSizeInMm are shown.
                        return this.Mode == IndexPrintMode.Computed;
                    case "MinNoOfPhotos":
                    case "MaxSizeInMm":
                        return this.Mode == IndexPrintMode.Image;
                }
            }

            // isEnabled is always true by this point, so every field not handled above is visible.
            return isEnabled;
        }

        #endregion
        #endregion
        #region IValidable Members

        /// <summary>
        /// Checks are made even when IsEnabled is false. A newly constructed instance has Rows and
        /// Columns at 0 and so returns the rows-and-columns error.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            // For example, Rows 3 with Columns 0 fails, and Rows 3 with Columns 4 passes.
            if (Rows <= 0 || Columns <= 0)
            {
                errors.Add("S_Config_IndexPrintParams_RowsAndColumnsAreNotValid");
            }

            // In any other mode a missing channel is allowed.
            if (Mode == IndexPrintMode.Computed && IndexPrintProductChannel == null)
            {
                errors.Add("S_Config_IndexPrintParams_IndexPrintProductChannelIsMandatory");
            }

            return errors;
        }

        #endregion

        #region Protected Methods
        protected void OnFieldsChanged()
        {
            if (this.FieldsChanged != null)
            {
                this.FieldsChanged(this, EventArgs.Empty);
            }
        }
        #endregion
        #region Private Methods
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
