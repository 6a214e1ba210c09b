/*
 * CorrectionPreset is a persisted object that pairs a name with a free-text block of commands.
 * Static helpers work with it in two ways: the list is loaded into a session the caller supplies,
 * while update and delete each open their own UnitOfWork, look the preset up by key and commit
 * only when it exists.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    public class CorrectionPreset : DomainObject
    {        

        public CorrectionPreset(Session session) : base(session) { }

        /// <summary>
        /// A size of -1 makes the Commands column unlimited in length instead of using the default
        /// string size.
        /// </summary>
        [SizeAttribute(-1)]
        public string Commands
        {
            get { return GetPropertyValue<string>("Commands"); }
            set { SetPropertyValue<string>("Commands", value); }
        }

        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        /// <summary>
        /// An unknown oid is ignored silently, with no error and no commit.
        /// </summary>
        public static void DeleteCorrectionPreset(int oid)
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                CorrectionPreset foundCorrectionPreset = uow.GetObjectByKey<CorrectionPreset>(oid);

                if (foundCorrectionPreset != null)
                {
                    foundCorrectionPreset.Delete();
                    uow.CommitChanges();
                }
            }
        }

        public static ICollection<CorrectionPreset> GetCorrectionPresets(Session session)
        {
            // Null criteria selects every preset, sorted by Name A to Z; the collection belongs to
            // the caller's session.
            ICollection<CorrectionPreset> collection = new XPCollection<CorrectionPreset>(session, null, new SortProperty("Name", SortingDirection.Ascending));

            return collection;
        }

        /// <summary>
        /// Both fields are overwritten together, so passing null for either one clears it; an
        /// unknown oid is a silent no-op.
        /// </summary>
        public static void UpdateCorrectionPreset(int oid, string name, string commands)
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                CorrectionPreset foundCorrectionPreset = uow.GetObjectByKey<CorrectionPreset>(oid);

                if (foundCorrectionPreset != null)
                {
                    foundCorrectionPreset.Name = name;
                    foundCorrectionPreset.Commands = commands;
                    uow.CommitChanges();
                }
            }
        }
    }
}
