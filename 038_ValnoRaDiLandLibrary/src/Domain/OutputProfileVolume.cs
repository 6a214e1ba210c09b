/*
 * Persisted named volume owned by an output profile through an XPO association. Validation
 * requires a non-empty Name that no other volume shares, checked inside the current session so
 * uncommitted objects count.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_OutputProfileVolume_SingularName", "Name", "Name")]
    public class OutputProfileVolume : DomainObject
    {
        #region Constructors and other methods

        public OutputProfileVolume(Session session) : base(session)
        {
        }

        #endregion


        #region Properties and indexers

        [Association]
        public OutputProfile OutputProfile
        {
            get
            {
                return this.GetPropertyValue<OutputProfile>("OutputProfile");
            }
            set
            {
                this.SetPropertyValue("OutputProfile", value);
            }
        }


        [Exportable]
        [DomainField("S_Config_OutputProfileVolume_Name", DomainFieldType.String, Mandatory = true)]
        public string Name
        {
            get
            {
                return this.GetPropertyValue<string>("Name");
            }
            set
            {
                this.SetPropertyValue("Name", value);
            }
        }

        #endregion


        #region Protected methods

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (string.IsNullOrEmpty(this.Name))
            {
                add("S_Config_OutputProfileVolume_Errors_NameIsMandatory");
                // Returning early skips the uniqueness query, so an empty name reports only the
                // mandatory error.
                return;
            }

            // Excluding its own GlobalUniqueId keeps the object from matching itself; renaming
            // volume A to the name of volume B yields one match and the NameIsUsed error.
            var criteria = CriteriaOperator.Parse("Name = ? AND GlobalUniqueId <> ?", this.Name, this.GlobalUniqueId);

            // InTransaction makes the query include objects created, changed or deleted in this
            // session but not yet committed.
            var volumes = new XPCollection<OutputProfileVolume>(PersistentCriteriaEvaluationBehavior.InTransaction, this.Session, criteria);
            if (volumes.Count > 0)
            {
                add("S_Config_OutputProfileVolume_Errors_NameIsUsed");
            }
        }

        #endregion

        /// <summary>
        /// Only Name is listed, matching the single exportable field.
        /// </summary>
        public override string GetFields()
        {
            return "Name";
        }
    }
}
