/*
 * Settings for index prints: grid size, fixed fee, header, logo, image label and the limits on
 * photo count and size. Editor labels are localization keys given through DomainField attributes.
 * GetFields gives the editor layout, and Validate checks the grid size. The session given to the
 * constructor stays exposed through Session.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintParams : IValidable, ISessionProvider, INotifyPropertyChanged
    {

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        
        #region Properties
        [DomainField("S_Config_IndexPrintParams_Columns", DomainFieldType.Int)]
        public int Columns { get; set; }

        [DomainField("S_Config_IndexPrintParams_FixFee", DomainFieldType.Decimal)]
        public decimal FixFee { get; set; }

        [DomainField("S_Config_IndexPrintParams_Header", "S_Config_IndexPrintParams_Header_Help", DomainFieldType.String)]
        public string Header { get; set; }

        [DomainField("S_Config_IndexPrintParams_ImageLabel", "S_Config_IndexPrintParams_ImageLabel_Help", DomainFieldType.IndexPrintImageLabelType)]
        public IndexPrintImageLabel ImageLabel { get; set; }

        [DomainField("S_Config_IndexPrintParams_IsEnabled", "S_Config_IndexPrintParams_IsEnabled_Help", DomainFieldType.Boolean)]
        public bool IsEnabled { get; set; }

        [DomainField("S_Config_IndexPrintParams_Logo", "S_Config_IndexPrintParams_Logo_Help", DomainFieldType.Image)]
        public string Logo { get; set; }

        [DomainField("S_Config_IndexPrintParams_MaxSizeInMm", "S_Config_IndexPrintParams_MaxSizeInMm_Help", DomainFieldType.Int)]
        public int MaxSizeInMm { get; set; }

        [DomainField("S_Config_IndexPrintParams_MinNoOfPhotos", "S_Config_IndexPrintParams_MinNoOfPhotos_Help", DomainFieldType.Int)]
        public int MinNoOfPhotos { get; set; }

        [DomainField("S_Config_IndexPrintParams_Rows", DomainFieldType.Int)]
        public int Rows { get; set; }

        public Session Session { get; private set; }
        #endregion

        #region Constructors

        public IndexPrintParams(Session session)
        {
            Session = session;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Comma-separated editor entries, with Rows+Columns grouped as one entry; names must match
        /// the properties.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,FixFee,Rows+Columns,Header,Logo,ImageLabel,MinNoOfPhotos,MaxSizeInMm";
        }
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            // Both values must be at least 1: Rows=3 with Columns=0 fails. A new instance starts
            // with both at 0, so it fails until they are set. The check runs even when IsEnabled
            // is false.
            if (Rows<=0 || Columns<=0)
            {
                // Added as a localization key, not as final text.
                errors.Add("S_Config_IndexPrintParams_RowsAndColumnsAreNotValid");
            }
            return errors;
        }

        private void OnPropertyChanged(string propertyName)
        {
            DelegateUtils.Invoke(PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
        }
        #endregion
    }
}
