/*
 * Helpers for XPO objects. One empties a collection so that its members are deleted. The other
 * copies a persistent object within its own session, optionally cloning its aggregated references
 * and child collections deeply.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    using DevExpress.Xpo;
    using DevExpress.Xpo.Metadata;
    using DevExpress.Xpo.Metadata.Helpers;
    using System.Collections;

    public static class XpoHelper
    {
        public static void ClearCollection(XPBaseCollection collection)
        {
            // While this flag is set, every BaseRemove also deletes the removed object; the flag
            // stays set afterwards.
            collection.DeleteObjectOnRemove = true;
            // Iterates over an ArrayList copy, because removing items from the live collection
            // during enumeration would break the loop.
            foreach (object item in new ArrayList(collection))
            {
                collection.BaseRemove(item);
            }
        }

        public static IXPSimpleObject CloneObject(IXPSimpleObject source, bool includeAggregated)
        {
            // The copy is created with the source's class and in the source's session.
            XPBaseObject target = (XPBaseObject) source.ClassInfo.CreateObject(source.Session);
            foreach (XPMemberInfo property in source.ClassInfo.PersistentProperties)
            {
                // Service fields and the key are not copied, so the clone keeps an identity of its
                // own.
                if (!(property is ServiceField) && !property.IsKey)
                {
                    object propertyValue;
                    // Only aggregated references are cloned recursively. Any other reference is
                    // copied as is, so the clone and the source point to the same object.
                    if (includeAggregated && (property.ReferenceType != null) && property.HasAttribute(typeof(AggregatedAttribute)))
                    {
                        // A null aggregated reference stays null, since CloneObject reads
                        // source.ClassInfo.
                        IXPSimpleObject aggregatedSource = (IXPSimpleObject) property.GetValue(source);
                        propertyValue = (aggregatedSource == null) ? null : CloneObject(aggregatedSource, true);
                    }
                    else
                    {
                        propertyValue = property.GetValue(source);
                    }
                    property.SetValue(target, propertyValue);
                }
            }
            if (includeAggregated)
            {
                foreach (XPMemberInfo property in source.ClassInfo.CollectionProperties)
                {
                    if (property.HasAttribute(typeof(AggregatedAttribute)))
                    {
                        XPBaseCollection targetCollection = (XPBaseCollection) property.GetValue(target);
                        // The source children are snapshotted first, and each one is cloned
                        // recursively into the target's collection.
                        ArrayList sourceChildren = new ArrayList((XPBaseCollection) property.GetValue(source));
                        foreach (IXPSimpleObject childSource in sourceChildren)
                        {
                            targetCollection.BaseAdd(CloneObject(childSource, true));
                        }
                    }
                }
            }
            return target;
        }
    }
}
