// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers): the
// base of the persistent classes - values kept by name, change tracking, the life-cycle hooks.
using System.Collections.Generic;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
	public interface IXPSimpleObject
	{
		Session Session { get; }
		XPClassInfo ClassInfo { get; }
	}

	public abstract class PersistentBase : IXPSimpleObject
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		internal readonly Dictionary<string, XPBaseCollection> Collections = new Dictionary<string, XPBaseCollection>();

		/// <summary>Joins the session: a new object (AfterConstruction runs), or one the session is loading.</summary>
		protected PersistentBase(Session session)
		{
			Session = session ?? Session.Constructing ?? Session.DefaultSession;
			Session.Register(this);
		}

		public Session Session { get; private set; }
		public XPClassInfo ClassInfo { get { return Session.Dictionary.GetClassInfo(GetType()); } }
		public bool IsLoading { get; internal set; }
		public bool IsDeleted { get; internal set; }

		public virtual void AfterConstruction() { }
		protected internal virtual void OnSaving() { }
		protected internal virtual void OnSaved() { }
		protected internal virtual void OnDeleting() { }
		protected internal virtual void OnDeleted() { }
		protected internal virtual void OnLoaded() { }

		public void Save() { Session.Save(this); }
		public void Delete() { Session.Delete(this); }
		public void Reload() { Session.Reload(this); }

		protected object GetPropertyValue(string propertyName)
		{
			object value;
			return values.TryGetValue(propertyName, out value) ? value : null;
		}

		protected T GetPropertyValue<T>(string propertyName)
		{
			object value = GetPropertyValue(propertyName);
			return value == null ? default(T) : (T)value;
		}

		protected bool SetPropertyValue<T>(string propertyName, T newValue)
		{
			return SetValueInternal(propertyName, newValue);
		}

		protected bool SetPropertyValue(string propertyName, object newValue)
		{
			return SetValueInternal(propertyName, newValue);
		}

		/// <summary>Stores the value; outside loading the object is marked changed and a changed
		/// association reference moves the object between its owners' loaded collections.</summary>
		internal bool SetValueInternal(string propertyName, object newValue)
		{
			object oldValue = GetPropertyValue(propertyName);
			values[propertyName] = newValue;
			if (IsLoading)
				return false;
			Session.MarkChanged(this);
			XPMemberInfo member = ClassInfo.FindMember(propertyName);
			if (member != null && !Equals(oldValue, newValue))
				Session.MoveBetweenCollections(this, member, oldValue as PersistentBase, newValue as PersistentBase);
			return !Equals(oldValue, newValue);
		}

		protected XPCollection GetCollection(string propertyName)
		{
			return (XPCollection)GetCollection(propertyName, typeof(XPCollection));
		}

		protected XPCollection<T> GetCollection<T>(string propertyName)
		{
			return (XPCollection<T>)GetCollection(propertyName, typeof(XPCollection<T>));
		}

		private XPBaseCollection GetCollection(string propertyName, System.Type collectionType)
		{
			XPBaseCollection collection;
			if (!Collections.TryGetValue(propertyName, out collection))
			{
				XPMemberInfo member = ClassInfo.FindMember(propertyName);
				collection = (XPBaseCollection)System.Activator.CreateInstance(collectionType, true);
				collection.Init(Session, member.CollectionElementType, null, null, true);
				collection.Owner = this;
				collection.OwnerMember = member;
				Collections[propertyName] = collection;
			}
			return collection;
		}
	}

	public class XPBaseObject : PersistentBase
	{
		public XPBaseObject() : base(null) { }
		public XPBaseObject(Session session) : base(session) { }
	}

	/// <summary>Holds the value of a [Delayed] property; this stand-in loads it with the row.</summary>
	public class XPDelayedProperty
	{
		public object Value { get; set; }
	}
}
