/*
 * Stores one hash per object id, with a unique index on ObjectId, so work on an object can be
 * skipped when its hash has not changed. ExecuteAndHash checks the stored hash in a fresh Session
 * and runs the caller's action only on a difference. It then records the new hash in a separate
 * UnitOfWork, but only if the action reports success.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    public class ObjectHashRegistry : DomainObject
    {
        public ObjectHashRegistry(Session session)
            : base(session)
        { }


        public String Hash
        {
            get { return GetPropertyValue<String>("Hash"); }
            set { SetPropertyValue<String>("Hash", value); }
        }


        [Indexed(Unique = true)]
        public String ObjectId
        {
            get { return GetPropertyValue<String>("ObjectId"); }
            set { SetPropertyValue<String>("ObjectId", value); }
        }


        public static void ExecuteAndHash(String objectId, String hash, Func<bool> updateAction)
        {
            // The && short-circuits, so updateAction is not called for a matching hash. When the
            // action returns false, the old hash stays and the action runs again on the next call.
            if (!HasSameHash(objectId, hash) && updateAction())
            {
                UpdateHash(objectId, hash);
            }
        }


        public static bool HasSameHash(String objectId, String hash)
        {
            using (Session session = new Session())
            {
                XPCollection<ObjectHashRegistry> registryCollection = new XPCollection<ObjectHashRegistry>(session, new BinaryOperator("ObjectId", objectId));
                ObjectHashRegistry registry = registryCollection.FirstOrDefault();

                // An object id with no record counts as changed.
                if (registry == null)
                {
                    return false;
                }

                // The comparison is ordinal and case-insensitive, so hashes differing only in
                // letter case match.
                return registry.Hash.Equals(hash, StringComparison.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// Updates or creates the record inside the caller's session without committing; the
        /// two-argument overload commits it in its own UnitOfWork.
        /// </summary>
        public static void UpdateHash(Session session, String objectId, String hash)
        {
            XPCollection<ObjectHashRegistry> registryCollection = new XPCollection<ObjectHashRegistry>(session, new BinaryOperator("ObjectId", objectId));
            ObjectHashRegistry registry = registryCollection.FirstOrDefault();

            if (registry == null)
            {
                registry = new ObjectHashRegistry(session) { ObjectId = objectId };
            }

            registry.Hash = hash;
        }


        public static void UpdateHash(String objectId, String hash)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                UpdateHash(unitOfWork, objectId, hash);
                unitOfWork.CommitChanges();
            }
        }
    }
}
