/*
 * Holds the settings for index prints of event photos. Each setting is a DomainField property
 * whose label is either literal text or a resource key. GetFields returns the names of all twelve
 * DomainField properties as one string, with commas separating entries and '+' joining names
 * inside one entry. Only Channel raises PropertyChanged, and Validate requires a Channel only
 * while printing is enabled. The Session is fixed by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.WindowsApp
{
    public class IndexPrintOfEventPhotosParams : IValidable, ISessionProvider, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Backing field for Channel, so that its setter can compare old and new values before
        /// notifying.
        /// </summary>
        private OutputProfileChannel channel;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// The session can be read through ISessionProvider, but only this constructor sets it.
        /// </summary>
        public IndexPrintOfEventPhotosParams(Session session)
        {
            Session = session;
        }
        #endregion Public Constructors

        #region Public Properties
        #region ApplyFill
        [DomainField("Adatta la foto allo spazio del provino (FILL)", DomainFieldType.Bool)]
        public bool ApplyFill
        {
            get;
            set;
        }
        #endregion
        #region CaptionFont
        [DomainField("Font didascalia", DomainFieldType.Font)]
        public string CaptionFont
        {
            get;
            set;
        }
        #endregion
        #region Channel
        [DomainField("Canale di stampa", DomainFieldType.OutputProfileChannel)]
        public OutputProfileChannel Channel
        {
            get
            {
                return channel;
            }
            set
            {
                // Setting the same channel again raises no notification.
                if (value != channel)
                {
                    channel = value;
                    this.OnPropertyChanged("Channel");
                }
            }
        }
        #endregion
        #region Columns
        [DomainField("Colonne", DomainFieldType.Int32)]
        public int Columns
        {
            get;
            set;
        }
        #endregion
        #region HeaderFont
        [DomainField("Font intestazione", DomainFieldType.Font)]
        public string HeaderFont
        {
            get;
            set;
        }
        #endregion
        #region HorizontalSpacingInMm
        [DomainField("S_Config_Products_MultiPhoto_HorizontalSpacingInMm", DomainFieldType.Double)]
        public double HorizontalSpacingInMm
        {
            get;
            set;
        }
        #endregion
        #region IsEnabled
        [DomainField("Abilita la stampa dei provini", DomainFieldType.Bool)]
        public bool IsEnabled
        {
            get;
            set;
        }
        #endregion
        #region KeepImageOrientation
        [DomainField("S_Config_Products_MultiPhoto_KeepImageOrientation", DomainFieldType.Bool)]
        public bool KeepImageOrientation { get; set; }
        #endregion
        #region Orientation
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get;
            set;
        }
        #endregion
        #region Rows
        [DomainField("Righe", DomainFieldType.Int32)]
        public int Rows
        {
            get;
            set;
        }
        #endregion
        #region Session
        public Session Session
        {
            get;
            private set;
        }
        #endregion
        #region UsePreparedFile
        /// <summary>
        /// The label is literal display text, not a resource key.
        /// </summary>
        [DomainField("Stampa il file con le modifiche applicate (più lento)", DomainFieldType.Bool)]
        public bool UsePreparedFile
        {
            get;
            set;
        }
        #endregion
        #region VerticalSpacingInMm
        [DomainField("S_Config_Products_MultiPhoto_VerticalSpacingInMm", DomainFieldType.Double)]
        public double VerticalSpacingInMm
        {
            get;
            set;
        }
        #endregion
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Session is left out because it carries no DomainField.
        /// </summary>
        public string GetFields()
        {
            return "IsEnabled,Orientation+Rows+Columns,HorizontalSpacingInMm+VerticalSpacingInMm,UsePreparedFile,ApplyFill,KeepImageOrientation,HeaderFont+CaptionFont,Channel";
        }

        /// <summary>
        /// A disabled configuration passes even with no channel. The error is literal text rather
        /// than a resource key.
        /// </summary>
        public ICollection<string> Validate()
        {
            List<string> errors = new List<string>();

            if (IsEnabled && Channel == null)
            {
                errors.Add("Il canale di stampa è obbligatorio!");
            }

            return errors;
        }
        #endregion Public Methods

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events
        #region Private Methods
        /// <summary>
        /// Reads the handler and invokes it only when at least one subscriber exists.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Private Methods
    }
}
