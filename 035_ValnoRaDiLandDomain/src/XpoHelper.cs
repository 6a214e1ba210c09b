/*
 * Helpers for copying data between persistent objects and raw ADO.NET data. Clone copies an object
 * and, if asked, its owned references and collections. ExecuteDataSet and GetDataTable run SQL on
 * the session's connection and return the result as tables. WriteDataSetToSession reads those
 * tables back by matching each table name to a persistent class and updating or inserting objects
 * by OID through FillObjectFromDataRow. It can also delete objects of that class that are absent
 * from the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
    public class XpoHelper
    {
        /// <summary>
        /// The constructor is private because the class is used only through its static members.
        /// </summary>
        private XpoHelper()
        { }

        public static IXPSimpleObject Clone(IXPSimpleObject source, bool includeAggregated)
        {
            if (source == null)
            {
                return null;
            }

            // The copy is created in the same session as the source.
            IXPSimpleObject cloned = (IXPSimpleObject)source.ClassInfo.CreateObject(source.Session);
            foreach (XPMemberInfo mi in source.ClassInfo.PersistentProperties)
            {
                // The key and service fields are skipped, so the copy keeps its own new key.
                if (!(mi is DevExpress.Xpo.Metadata.Helpers.ServiceField) && !mi.IsKey)
                {
                    Object value;
                    // Only aggregated references are copied deeply, through recursion; a null
                    // reference goes through Clone's null check and stays null. Other references
                    // are shared with the source.
                    if (includeAggregated && mi.ReferenceType != null
                        && mi.HasAttribute(typeof(AggregatedAttribute)))
                    {
                        value = Clone((IXPSimpleObject)mi.GetValue(source), true);
                    }
                    else
                    {
                        value = mi.GetValue(source);
                    }
                    mi.SetValue(cloned, value);
                }
            }

            // Only collections marked as aggregated are filled, each child being cloned in turn;
            // other collections of the copy stay empty.
            if (includeAggregated)
            {
                foreach (XPMemberInfo mi in source.ClassInfo.CollectionProperties)
                {
                    if (mi.HasAttribute(typeof(AggregatedAttribute)))
                    {
                        XPCollection clonedCollection = (XPCollection)mi.GetValue(cloned);
                        foreach (IXPSimpleObject origObject in (XPCollection)mi.GetValue(source))
                        {
                            clonedCollection.Add(Clone(origObject, true));
                        }
                    }
                }
            }
            return cloned;
        }

        public static void FillObjectFromDataRow(IXPSimpleObject obj, DataRow dr)
        {
            foreach (XPMemberInfo mi in obj.ClassInfo.PersistentProperties)
            {
                // Properties are matched to columns by their mapping field name; properties
                // without a matching column keep their current value.
                if (!mi.IsKey && (!(mi is DevExpress.Xpo.Metadata.Helpers.ServiceField)
                    && dr.Table.Columns.Contains(mi.MappingField)))
                {
                    try
                    {
                        mi.SetValue(obj, dr[mi.MappingField]);
                    }
                    catch (InvalidCastException)
                    {
                        mi.SetValue(obj, null);
                    }
                }
            }
        }

        public static DataSet ExecuteDataSet(Session session, string cmdText)
        {
            using (IDbCommand cmd = session.Connection.CreateCommand())
            {
                cmd.CommandText = cmdText;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // The reader is fully converted before both the reader and the command are
                    // disposed.
                    return DataHelper.ConvertDataReaderToDataSet(reader);
                }
            }
        }

        public static DataTable GetDataTable(string name, string sql)
        {
            DataSet ds = ExecuteDataSet(Session.DefaultSession, sql);
            DataTable dt = ds.Tables[0];
            // Naming the table matters: WriteDataSetToSession finds the target class by matching
            // the table name.
            dt.TableName = name;
            return dt;
        }
        #region --- Write DataSet To Session ---

        public static void DeletePageItems(XPCollection items, IList itemsToRemove)
        {
            foreach (XPBaseObject delItem in itemsToRemove)
            {
                // Each item is taken out of the collection before it is deleted.
                items.Remove(delItem);
                delItem.Delete();
            }
        }

        public static void ClearCollection(XPCollection items)
        {
            if (items != null && items.Count > 0)
            {
                // The items are copied into a list first, because removing from the collection
                // while looping over it would change it mid-loop.
                ArrayList objToDelete = new ArrayList(items);
                foreach (XPBaseObject obj in objToDelete)
                {
                    items.Remove(obj);
                    // Unsaved new objects are only taken out of the collection, not deleted.
                    if (obj.Session.IsNewObject(obj) == false)
                    {
                        obj.Delete();
                    }
                }
            }
        }

        public static void WriteDataSetToSession(Session session, DataSet ds, bool deleteObjects)
        {
            foreach (DataTable dt in ds.Tables)
            {
                string tableName = dt.TableName;
                foreach (XPClassInfo ci in session.Dictionary.Classes)
                {
                    if (ci.TableName == tableName)
                    {
                        // The list starts with every stored object of this class; each matched row
                        // removes its object, so only objects missing from the table remain.
                        // Example: stored A, B, C and rows A, D: A is updated, D is created with
                        // key D, and B and C are deleted when deleteObjects is set.
                        XPCollection objToDelete = new XPCollection(session, ci);
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Each row needs an OID column holding a Guid, or this cast throws.
                            Guid key = (Guid)dr["OID"];
                            XPBaseObject obj = session.GetObjectByKey(ci, key, false) as XPBaseObject;
                            if (obj == null)
                            {
                                obj = ci.CreateObject(session) as XPBaseObject;
                                ci.KeyProperty.SetValue(obj, key);
                            }
                            XpoHelper.FillObjectFromDataRow(obj, dr);
                            obj.Save();
                            objToDelete.Remove(obj);
                        }
                        if (deleteObjects)
                        {
                            session.Delete(objToDelete);
                        }
                        // Only the first class with a matching table name is used; tables with no
                        // matching class are skipped.
                        break;
                    }
                }
            }
        }
        #endregion // Write DataSet To Session
    }
}
