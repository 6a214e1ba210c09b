/*
 * Manages domain objects that belong to a collection on a parent object. A new object is added to
 * that collection inside the session it was created in. Items are read from the same collection.
 */
using System;
using System.Collections;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class AggregatedDomainObjectController<T, TParent> : DomainObjectController<T>
		where T : DomainObject
		where TParent : DomainObject
	{
		public AggregatedDomainObjectController (TParent parentObject, Func<TParent, XPCollection<T>> getCollection)
		{
			this.parentObject = parentObject;
			this.getCollection = getCollection;
		}

		private readonly Func<TParent, XPCollection<T>> getCollection;
		private readonly TParent parentObject;

		public override DomainObject CreateObject (DependencyObject owner, Session session, Func<Session, DomainObject> func)
		{
			var obj = base.CreateObject (owner, session, func);
			// The parent is mapped into the nested unit of work so that the new object and the
			// parent's collection share one session.
			var nestedUnitOfWork = session as NestedUnitOfWork;
			var nestedParent = nestedUnitOfWork.GetNestedObject (parentObject);
			getCollection (nestedParent).Add ((T)obj);
			return obj;
		}

		public override IList GetItems (Session session)
		{
			// Lists the collection as held by the original parent object.
			return getCollection (parentObject);
		}
	}
}
