// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers): a unit
// of work inside another session. It works on copies of the parent's objects; CommitChanges copies
// its changes back into the parent (which saves them with its own commit), dropping it discards them.
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
	public class NestedUnitOfWork : UnitOfWork
	{
		private readonly Dictionary<PersistentBase, PersistentBase> toParent = new Dictionary<PersistentBase, PersistentBase>();
		private readonly Dictionary<PersistentBase, PersistentBase> fromParent = new Dictionary<PersistentBase, PersistentBase>();

		internal NestedUnitOfWork(Session parent)
			: base(parent.DataLayer)
		{
			Parent = parent;
		}

		public Session Parent { get; private set; }

		public T GetNestedObject<T>(T obj) { return (T)GetNestedObject((object)obj); }

		/// <summary>This unit's copy of a parent object, made on first request.</summary>
		public object GetNestedObject(object obj)
		{
			var parentObject = obj as PersistentBase;
			if (parentObject == null || parentObject.Session == this)
				return obj;
			PersistentBase nested;
			if (!fromParent.TryGetValue(parentObject, out nested))
			{
				nested = CreateLoading(parentObject.ClassInfo);
				fromParent[parentObject] = nested;
				toParent[nested] = parentObject;
				Copy(parentObject, nested, true, GetNestedObject);
			}
			return nested;
		}

		/// <summary>The parent's object for a copy; for an object made here, a new one in the parent.</summary>
		private object ToParent(object obj)
		{
			var nested = obj as PersistentBase;
			if (nested == null || nested.Session != this)
				return obj;
			PersistentBase parentObject;
			if (!toParent.TryGetValue(nested, out parentObject))
			{
				parentObject = (PersistentBase)nested.ClassInfo.CreateObject(Parent);
				toParent[nested] = parentObject;
				fromParent[parentObject] = nested;
			}
			return parentObject;
		}

		private static void Copy(PersistentBase from, PersistentBase to, bool withKey, System.Func<object, object> map)
		{
			to.IsLoading = withKey;
			foreach (XPMemberInfo member in from.ClassInfo.PersistentProperties.Where(m => withKey || !m.IsKey))
				member.SetValue(to, map(member.GetValue(from)));
			to.IsLoading = false;
		}

		public override object GetObjectByKey(XPClassInfo classInfo, object id)
		{
			return GetNestedObject(Parent.GetObjectByKey(classInfo, id));
		}

		internal override List<PersistentBase> Query(XPClassInfo info, CriteriaOperator criteria, bool inTransaction, bool selectDeleted)
		{
			var binary = criteria as BinaryOperator;
			var value = binary == null ? null : binary.RightOperand as OperandValue;
			IEnumerable<PersistentBase> found = new List<PersistentBase>();
			if (value == null || !(value.Value is PersistentBase) || toParent.ContainsKey((PersistentBase)value.Value))
			{
				if (value != null && value.Value is PersistentBase)
					criteria = new BinaryOperator(binary.LeftOperand, new OperandValue(ToParent(value.Value)), binary.OperatorType);
				found = Parent.Query(info, criteria, true, selectDeleted).Select(o => (PersistentBase)GetNestedObject(o));
			}
			return found.Union(ToSave.Where(o => info.ClassType.IsInstanceOfType(o)))
				.Where(o => (selectDeleted || !o.IsDeleted) && Fit(o, criteria)).ToList();
		}

		internal override object Normalize(object value)
		{
			var obj = value as PersistentBase;
			return obj != null && toParent.ContainsKey(obj) ? Parent.Normalize(toParent[obj]) : base.Normalize(value);
		}

		internal override List<PersistentBase> StoredLinks(PersistentBase owner, XPMemberInfo member)
		{
			return toParent.ContainsKey(owner) ? Parent.LoadLinks(toParent[owner], member).Select(o => (PersistentBase)GetNestedObject(o)).ToList() : new List<PersistentBase>();
		}

		public override void Reload(object theObject)
		{
			var obj = (PersistentBase)theObject;
			foreach (XPBaseCollection collection in obj.Collections.Values)
				collection.Reload();
			ToSave.Remove(obj);
			if (toParent.ContainsKey(obj))
				Copy(toParent[obj], obj, true, GetNestedObject);
		}

		/// <summary>Copies the changes into the parent session; a parent that is no unit of work writes them at once.</summary>
		public override void CommitChanges()
		{
			CallOnSaving();
			List<PersistentBase> saving = ToSave.Where(o => !o.IsDeleted).ToList();
			foreach (PersistentBase obj in saving)
				ToParent(obj);
			foreach (PersistentBase obj in saving)
			{
				var parentObject = (PersistentBase)ToParent(obj);
				Copy(obj, parentObject, false, ToParent);
				if (!Parent.ToSave.Contains(parentObject))
					Parent.ToSave.Add(parentObject);
				NewObjects.Remove(obj);
			}
			foreach (PersistentBase obj in ToDelete)
				Parent.Delete(ToParent(obj));
			foreach (var link in Links)
				Parent.Links.Add(System.Tuple.Create((PersistentBase)ToParent(link.Item1), link.Item2, (PersistentBase)ToParent(link.Item3), link.Item4));
			ToSave.Clear();
			ToDelete.Clear();
			Links.Clear();
			if (!Parent.IsUnitOfWork)
				Parent.CommitChanges();
		}
	}
}
