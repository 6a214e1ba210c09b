/*
 * Holds the settings of one watched directory as a persistent object: its path, whether it is
 * enabled, a group name, and whether photos are deleted after they are acquired. New folders start
 * enabled and keep their photos. Validation rejects a folder with a null or empty directory.
 */
using System;
using System.Drawing.Printing;

using DevExpress.Data;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Utils;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("Watch folder", "Directory", "Directory")]
    public class WatchFolder : DomainObject
    {
        #region Constructor

        public WatchFolder(Session session) : base(session)
        { }

        #endregion

        #region Public Properties
        
        [DomainField("Elimina le foto dopo l'acquisizione", DomainFieldType.Boolean)]
        public bool DeletePhotosAfterAcquisition
        {
            get { return GetPropertyValue<bool>("DeletePhotosAfterAcquisition"); }
            set { SetPropertyValue<bool>("DeletePhotosAfterAcquisition", value); }
        }

        [DomainField("Directory", DomainFieldType.Directory)]
        public string Directory
        {
            get { return GetPropertyValue<string>("Directory"); }
            set { SetPropertyValue<string>("Directory", value); }
        }
        
        [DomainField("Gruppo", DomainFieldType.String)]
        public string Group
        {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue<string>("Group", value); }
        }

        [DomainField("Abilitata", DomainFieldType.Boolean)]
        public bool IsEnabled
        {
            get { return GetPropertyValue<bool>("IsEnabled"); }
            set { SetPropertyValue<bool>("IsEnabled", value); }
        }
        
        #endregion

        #region Base Overrides

        /// <summary>
        /// These defaults apply only to newly created objects, so a new watch folder is active and
        /// keeps its photos.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            this.IsEnabled = true;
            this.DeletePhotosAfterAcquisition = false;
        }
        
        /// <summary>
        /// Returns the four settings as a comma-separated list of field names.
        /// </summary>
        public override string GetFields()
        {
            return "Directory,IsEnabled,Group,DeletePhotosAfterAcquisition";
        }

        protected override void AddValidationErrors(Action<String> add)
        {
            base.AddValidationErrors(add);

            // Only null or empty text is rejected. A path made only of spaces passes this check.
            if (String.IsNullOrEmpty(Directory))
            {
                add("La directory è obbligatoria.");
            }
        }

        #endregion
    }
}
