// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers):
// collections - by criteria and sorting, or the items of an object's association - loaded on first
// use; XPQuery for LINQ (run in memory) and XPDataView over raw query results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
	public class SortProperty
	{
		public SortProperty(string propertyName, SortingDirection direction)
		{
			PropertyName = propertyName;
			Direction = direction;
		}

		public string PropertyName { get; private set; }
		public SortingDirection Direction { get; private set; }
	}

	/// <summary>A collection's sort order; a change re-sorts the loaded items.</summary>
	public class SortingCollection : Collection<SortProperty>
	{
		internal Action Changed;
		protected override void InsertItem(int index, SortProperty item) { base.InsertItem(index, item); Changed(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
		protected override void ClearItems() { base.ClearItems(); Changed(); }
	}

	public abstract class XPBaseCollection : IList
	{
		private List<object> items;
		private CriteriaOperator criteria;
		private bool inTransaction, selectDeleted;

		internal void Init(Session session, XPClassInfo info, CriteriaOperator criteria, SortProperty[] sorting, bool inTransaction)
		{
			Session = session ?? Session.DefaultSession;
			ObjectClassInfo = info;
			this.criteria = criteria;
			Sorting = new SortingCollection { Changed = () => { if (items != null) items = Sort(items.Cast<PersistentBase>()); } };
			foreach (SortProperty sort in sorting ?? new SortProperty[0])
				Sorting.Add(sort);
			this.inTransaction = inTransaction;
		}

		public Session Session { get; private set; }
		public XPClassInfo ObjectClassInfo { get; private set; }
		/// <summary>With it, BaseRemove also deletes the object.</summary>
		public bool DeleteObjectOnRemove { get; set; }
		internal PersistentBase Owner { get; set; }
		internal XPMemberInfo OwnerMember { get; set; }
		internal bool IsLoaded { get { return items != null; } }

		public SortingCollection Sorting { get; private set; }

		/// <summary>With it, objects deleted but not yet purged are loaded too.</summary>
		public bool SelectDeleted
		{
			get { return selectDeleted; }
			set { selectDeleted = value; items = null; }
		}

		public CriteriaOperator Criteria
		{
			get { return criteria; }
			set { criteria = value; items = null; }
		}

		private List<object> Items
		{
			get
			{
				if (items == null)
				{
					List<PersistentBase> loaded;
					if (Owner == null)
						loaded = Session.Query(ObjectClassInfo, criteria, inTransaction, selectDeleted);
					else if (OwnerMember.IsManyToMany)
						loaded = Session.LoadLinks(Owner, OwnerMember);
					else if (OwnerMember.AssociatedMember == null)
						loaded = new List<PersistentBase>();
					else
						loaded = Session.Query(ObjectClassInfo, new BinaryOperator(OwnerMember.AssociatedMember.Name, Owner), true, false);
					items = Sort(loaded);
				}
				return items;
			}
		}

		private List<object> Sort(IEnumerable<PersistentBase> loaded)
		{
			foreach (SortProperty sort in Sorting.Reverse())
				loaded = sort.Direction == SortingDirection.Ascending
					? loaded.OrderBy(o => Session.Normalize(Session.ReadPath(o, sort.PropertyName)), Comparer<object>.Default)
					: loaded.OrderByDescending(o => Session.Normalize(Session.ReadPath(o, sort.PropertyName)), Comparer<object>.Default);
			return loaded.Cast<object>().ToList();
		}

		public int Count { get { return Items.Count; } }

		/// <summary>Loads the items again on next use.</summary>
		public void Reload() { items = null; }

		internal void Remember(object obj)
		{
			if (items != null && !items.Contains(obj))
				items.Add(obj);
		}

		internal void Forget(object obj)
		{
			if (items != null)
				items.Remove(obj);
		}

		/// <summary>Adds the object; for an association the object's reference is set to the owner
		/// (or, many-to-many, a link is made).</summary>
		public int BaseAdd(object newObject)
		{
			var obj = (PersistentBase)newObject;
			List<object> loaded = Items;
			XPMemberInfo partner = OwnerMember == null ? null : OwnerMember.AssociatedMember;
			if (partner != null && partner.IsCollection)
			{
				Session.Links.Add(Tuple.Create(Owner, OwnerMember, obj, true));
				Partner(obj).Remember(Owner);
			}
			else if (partner != null)
			{
				partner.SetValue(obj, Owner);
				Session.MarkChanged(obj);
			}
			Remember(obj);
			return loaded.IndexOf(obj);
		}

		public bool BaseRemove(object theObject)
		{
			var obj = (PersistentBase)theObject;
			bool contained = Items.Contains(obj);
			XPMemberInfo partner = OwnerMember == null ? null : OwnerMember.AssociatedMember;
			if (partner != null && partner.IsCollection)
			{
				Session.Links.Add(Tuple.Create(Owner, OwnerMember, obj, false));
				Partner(obj).Forget(Owner);
			}
			else if (partner != null && partner.GetValue(obj) == Owner)
			{
				partner.SetValue(obj, null);
				Session.MarkChanged(obj);
			}
			Forget(obj);
			if (DeleteObjectOnRemove)
				Session.Delete(obj);
			return contained;
		}

		private XPBaseCollection Partner(PersistentBase obj)
		{
			return (XPBaseCollection)OwnerMember.AssociatedMember.GetValue(obj);
		}

		public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
		public void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
		public bool Contains(object value) { return Items.Contains(value); }
		public int IndexOf(object value) { return Items.IndexOf(value); }
		int IList.Add(object value) { return BaseAdd(value); }
		void IList.Remove(object value) { BaseRemove(value); }
		void IList.Clear() { foreach (object obj in Items.ToList()) BaseRemove(obj); }
		void IList.Insert(int index, object value) { BaseAdd(value); }
		void IList.RemoveAt(int index) { BaseRemove(Items[index]); }
		object IList.this[int index] { get { return Items[index]; } set { throw new NotSupportedException(); } }
		bool IList.IsReadOnly { get { return false; } }
		bool IList.IsFixedSize { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		bool ICollection.IsSynchronized { get { return false; } }
	}

	public class XPCollection : XPBaseCollection
	{
		internal XPCollection() { }
		public XPCollection(Type objType) : this(null, objType) { }
		public XPCollection(Type objType, CriteriaOperator criteria, params SortProperty[] sortProperties) : this(null, objType, criteria, sortProperties) { }
		public XPCollection(Session session, Type objType) : this(session, objType, null) { }

		public XPCollection(Session session, Type objType, CriteriaOperator criteria, params SortProperty[] sortProperties)
		{
			Init(session, XPDictionary.Default.GetClassInfo(objType), criteria, sortProperties, false);
		}

		public XPCollection(Session session, XPClassInfo objectClassInfo)
		{
			Init(session, objectClassInfo, null, null, false);
		}

		public object this[int index] { get { return ((IList)this)[index]; } }
		public int Add(object newObject) { return BaseAdd(newObject); }
		public void Remove(object theObject) { BaseRemove(theObject); }
	}

	public class XPCollection<T> : XPBaseCollection, ICollection<T>
	{
		internal XPCollection() { }
		public XPCollection(Session session) : this(session, null) { }

		public XPCollection(Session session, CriteriaOperator theCriteria, params SortProperty[] sortProperties)
		{
			Init(session, XPDictionary.Default.GetClassInfo(typeof(T)), theCriteria, sortProperties, false);
		}

		public XPCollection(PersistentCriteriaEvaluationBehavior criteriaEvaluationBehavior, Session session, CriteriaOperator theCriteria)
		{
			Init(session, XPDictionary.Default.GetClassInfo(typeof(T)), theCriteria, null, criteriaEvaluationBehavior == PersistentCriteriaEvaluationBehavior.InTransaction);
		}

		public T this[int index] { get { return (T)((IList)this)[index]; } }
		public void Add(T newObject) { BaseAdd(newObject); }
		public bool Remove(T theObject) { return BaseRemove(theObject); }
		public bool Contains(T item) { return base.Contains(item); }
		public void CopyTo(T[] array, int arrayIndex) { base.CopyTo(array, arrayIndex); }
		public new IEnumerator<T> GetEnumerator()
		{
			IEnumerator items = base.GetEnumerator();
			while (items.MoveNext())
				yield return (T)items.Current;
		}

		void ICollection<T>.Clear() { ((IList)this).Clear(); }
		bool ICollection<T>.IsReadOnly { get { return false; } }
	}

	/// <summary>A LINQ source over a class's stored objects; the query runs in memory.</summary>
	public class XPQuery<T> : IEnumerable<T>
	{
		private readonly Session session;

		public XPQuery(Session session) { this.session = session; }

		public IEnumerator<T> GetEnumerator()
		{
			return session.Query(XPDictionary.Default.GetClassInfo(typeof(T)), null, false, false).Cast<T>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>Rows of a raw query (Session.ExecuteQuery) as bindable items with the added properties.</summary>
	public class XPDataView : IEnumerable
	{
		private readonly DataTable table = new DataTable();

		public void AddProperty(string name, Type type) { table.Columns.Add(name, type); }

		public void LoadData(SelectedData data)
		{
			table.Rows.Clear();
			foreach (DataRow row in data.Table.Rows)
				table.LoadDataRow(row.ItemArray.Take(table.Columns.Count).ToArray(), true);
		}

		public IEnumerator GetEnumerator() { return table.DefaultView.GetEnumerator(); }
	}
}
