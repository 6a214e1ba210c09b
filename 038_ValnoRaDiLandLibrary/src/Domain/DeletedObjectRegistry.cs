/*
 * Stores one global unique id string per record in an indexed column, so the ids can be looked up
 * in the database. The static RemoveFromDeletedObjects looks up a record by that id within the
 * given session and deletes the first match it finds. If nothing matches, the call does nothing.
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
    public class DeletedObjectRegistry : DomainObject
    {
        #region Contructor

        public DeletedObjectRegistry(Session session) : base(session) 
        { }
        
        #endregion

        #region Xpo Persistent Properties

        [Indexed]
        public string DeletedObjectGlobalUniqueId
        {
            get { return GetPropertyValue<string>("DeletedObjectGlobalUniqueId"); }
            set { SetPropertyValue<string>("DeletedObjectGlobalUniqueId", value); }
        }
        #endregion

        #region Public Static Methods

        public static void RemoveFromDeletedObjects(Session session, string globalUniqueId)
        {
            // FindObject returns a single object or null. If duplicate rows share the same id, one
            // call removes only one of them.
            DeletedObjectRegistry registry = session.FindObject<DeletedObjectRegistry>(new BinaryOperator("DeletedObjectGlobalUniqueId", globalUniqueId));
            if (registry != null)
            {
                registry.Delete();
            }
        }

        public static void RegisterGlobalUniqueId(Session session, Guid globalUniqueId)
        {
        }
        #endregion
    }
}
