/*
 * Settings for index prints of event photos: layout, spacing, fonts, orientation and print
 * channel. They are edited through DomainField-attributed properties whose labels are either
 * literal text or localization keys. GetFields gives the layout of the editor. Validate requires a
 * channel only when printing is enabled. Of all the properties, only Channel raises
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintOfEventPhotosParams : IValidable, ISessionProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Channel, so the setter can compare and notify.
        /// </summary>
        private OutputProfileChannel channel;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        [DomainField("Adatta la foto allo spazio del provino (FILL)", DomainFieldType.Boolean)]
        public bool ApplyFill { get; set; }

        [DomainField("Font didascalia", DomainFieldType.Font)]
        public string CaptionFont { get; set; }

        [DomainField("Canale di stampa", DomainFieldType.OutputProfileChannelType)]
        public OutputProfileChannel Channel { get { return channel; } set { if (value != channel) { channel = value; OnPropertyChanged("Channel"); } } }

        [DomainField("Colonne", DomainFieldType.Int)]
        public int Columns { get; set; }

        [DomainField("Font intestazione", DomainFieldType.Font)]
        public string HeaderFont { get; set; }

        [DomainField("S_Config_Products_MultiPhoto_HorizontalSpacingInMm", DomainFieldType.Double)]
        public double HorizontalSpacingInMm { get; set; }

        [DomainField("Abilita la stampa dei provini", DomainFieldType.Boolean)]
        public bool IsEnabled { get; set; }

        [DomainField("S_Config_Products_MultiPhoto_KeepImageOrientation", DomainFieldType.Boolean)]
        public bool KeepImageOrientation { get; set; }

        [DomainField("S_Config_Products_Orientation", DomainFieldType.OutputProfilePhotoOrientationType)]
        public ProductOrientation Orientation { get; set; }

        [DomainField("Righe", DomainFieldType.Int)]
        public int Rows { get; set; }

        /// <summary>
        /// Given in the constructor and not changeable from outside.
        /// </summary>
        public Session Session { get; private set; }

        [DomainField("Stampa il file con le modifiche applicate (più lento)", DomainFieldType.Boolean)]
        public bool UsePreparedFile { get; set; }

        [DomainField("S_Config_Products_MultiPhoto_VerticalSpacingInMm", DomainFieldType.Double)]
        public double VerticalSpacingInMm { get; set; }
        #endregion

        #region Constructors

        public IndexPrintOfEventPhotosParams(Session session)
        {
            Session = session;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Entries are separated by commas, and '+' joins several properties into one entry, for
        /// example Orientation+Rows+Columns. Each name must match a property name. Session is not
        /// listed.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,Orientation+Rows+Columns,HorizontalSpacingInMm+VerticalSpacingInMm,UsePreparedFile,ApplyFill,KeepImageOrientation,HeaderFont+CaptionFont,Channel";
        }
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            // A disabled configuration with a null Channel passes. The message is literal text,
            // not a localization key.
            if (IsEnabled)
            {
                if (Channel == null)
                {
                    errors.Add("Il canale di stampa è obbligatorio!");
                }
            }
            return errors;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Only the Channel setter calls this.
            DelegateUtils.Invoke(PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
        }
        #endregion
    }
}
