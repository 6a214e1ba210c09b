using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// Classe base con chiave Oid di tipo guid, per la definizione di oggetti che non verranno cachati in memoria
	/// </summary>
	[NonPersistent, OptimisticLocking(false)]
	public class SimpleObject : XPBaseObject, IEditableObject
	{
		[Key(true)]
		public Guid Oid;

		public bool IsNewObject
		{
			get { return Session.IsNewObject(this); }
		}

		public virtual string Caption
		{
			get { return string.Empty; }
		}

		private XPDelayedProperty customProperties = new XPDelayedProperty();
		/// <summary>
		/// Delayed means the stored blob is read only when the property is first used;
		/// HashtableValueConverter turns the stored bytes into the Hashtable and back.
		/// </summary>
		[Delayed("customProperties"), Persistent("CustomProperties"), ValueConverter(typeof(HashtableValueConverter))]
		public Hashtable CustomProperties
		{
			get { return (Hashtable)customProperties.Value; }
			set { customProperties.Value = value; }
		}

		/// <summary>
		/// Cloning
		/// </summary>
		public virtual SimpleObject Clone()
		{
			// The as-cast yields null when the copy is not a SimpleObject; in that case no
			// initialization runs and null is returned.
			SimpleObject clonedObject = XpoHelper.Clone(this, true) as SimpleObject;
			if (clonedObject != null)
				InitializeClonedObject(clonedObject);
			return clonedObject;
		}

		protected virtual void InitializeClonedObject(SimpleObject clonedObject)
		{
			// Gives the clone its own Hashtable with the same entries, so adding or removing keys
			// on one object leaves the other unchanged.
			clonedObject.customProperties.Value = new Hashtable(CustomProperties);
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			customProperties.Value = new Hashtable();
		}

		public virtual bool CanDelete()
		{
			return true;
		}

		public override string ToString()
		{
			return Caption;
		}

		public IDictionary GetValues()
		{
			IDictionary res = new Hashtable();
			PropertyInfo[] pis = GetType().GetProperties();
			foreach (PropertyInfo pi in pis)
			{
				// Only public properties with both a getter and a setter count, and Guid ones such
				// as OrigOid are left out.
				if (pi.CanRead && pi.CanWrite && pi.PropertyType != typeof(Guid))
				{
					// Only value types (enums and bool included) and strings are kept; for a
					// Customer this yields Code, Name1, Source, Unread, Changed and similar.
					if (pi.PropertyType.IsValueType || pi.PropertyType == typeof(string))
						res.Add(pi.Name, pi.GetValue(this, null));
				}
			}
			return res;
		}

		public void SetValue(string propName, string propValue)
		{
			// Unknown names, read-only properties and types other than enum, int, string, bool and
			// decimal are silently ignored.
			PropertyInfo pi = GetType().GetProperty(propName);
			if (pi != null && pi.CanWrite)
			{
				if (pi.PropertyType.IsEnum)
				{
					// Enum names match case-insensitively; text that names no member makes
					// Enum.Parse throw.
					object pv = Enum.Parse(pi.PropertyType, propValue, true);
					pi.SetValue(this, pv, null);
					return;
				}
				else if (pi.PropertyType == typeof(int))
				{
					pi.SetValue(this, Convert.ToInt32(propValue), null);
					return;
				}
				else if (pi.PropertyType == typeof(string))
				{
					pi.SetValue(this, Convert.ToString(propValue), null);
					return;
				}
				else if (pi.PropertyType == typeof(bool))
				{
					pi.SetValue(this, Convert.ToBoolean(propValue), null);
					return;
				}
				else if (pi.PropertyType == typeof(decimal))
				{
					pi.SetValue(this, Convert.ToDecimal(propValue), null);
					return;
				}
			}
		}

		#region IEditableObject Members

		/// <summary>
		/// The edit-transaction callbacks do nothing, so CancelEdit leaves changed values in place.
		/// </summary>
		void IEditableObject.BeginEdit()
		{
		}

		void IEditableObject.EndEdit()
		{
		}

		void IEditableObject.CancelEdit()
		{
		}

		#endregion
	}

	/// <summary>
	/// Classe di riferimento per alias (solo verifica di unicita' degli alias)
	/// </summary>
	[NonPersistent]
	public class AliasBase : SimpleObject
	{
		private string alias = string.Empty;
		[Indexed(Unique = true)]
		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		public bool HasValidAlias()
		{
			return (alias != null) && (alias.Length > 0);
		}
	}

	/// <summary>
	/// Classe base con chiave Oid di tipo guid, per la definizione di oggetti che verranno cachati in memoria
	/// </summary>
	[NonPersistent, OptimisticLocking(true)]
	public class ComplexObject : SimpleObject
	{
		private System.Guid origOid = System.Guid.Empty;
		[Indexed]
		public System.Guid OrigOid
		{
			get { return origOid; }
			set { origOid = value; }
		}

		private bool unread = false;
		public bool Unread
		{
			get { return unread; }
			set { unread = value; }
		}

		private string notes = string.Empty;
		[Size(1000)]
		public string Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		private bool changed = false;
		[NonPersistent]
		public bool Changed
		{
			get { return changed; }
			set { changed = value; }
		}

		/// <summary>
		/// Objects queued here are deleted when this object is saved, after the base save handling.
		/// </summary>
		private ArrayList objectsToDelete = new ArrayList();
		[NonPersistent]
		public ArrayList ObjectsToDelete
		{
			get { return objectsToDelete; }
			set { objectsToDelete = value; }
		}

		protected override void OnDeleting()
		{
			DeletePartialData();
			base.OnDeleting();
		}

		protected override void OnSaving()
		{
			base.OnSaving();
			foreach (XPBaseObject obj in ObjectsToDelete)
				obj.Delete();
		}

		public ArrayList ValidateErrors()
		{
			ArrayList errors = new ArrayList();

			FillWithErrors(errors);

			return errors;
		}

		public ArrayList ValidateWarnings()
		{
			ArrayList warnings = new ArrayList();

			FillWithWarnings(warnings);

			return warnings;
		}

		protected virtual void FillWithErrors(ArrayList errors)
		{
		}

		protected virtual void FillWithWarnings(ArrayList warnings)
		{
		}

		public virtual void ReloadChanges()
		{
			Changed = false;

			// Pending deletions are dropped before reloading, so queued children survive.
			ObjectsToDelete.Clear();

			base.Reload();

			// Every collection marked Aggregated is reloaded together with each of its members,
			// which also discards unsaved edits to child objects.
			foreach (XPMemberInfo miCol in ClassInfo.CollectionProperties)
			{
				if (miCol.HasAttribute(typeof(AggregatedAttribute)))
				{
					XPCollection objAggrCol = (XPCollection)miCol.GetValue(this);
					objAggrCol.Reload();
					foreach (XPBaseObject obj in objAggrCol)
						obj.Reload();
				}
			}
		}

		protected virtual void DeletePartialData()
		{
		}

		public void DeleteIfNeed()
		{
			// A saved object goes through Delete, which reaches DeletePartialData via OnDeleting;
			// an unsaved one only has its partial data removed.
			if (!IsNewObject)
				base.Delete();
			else
				DeletePartialData();
		}
	}
}
