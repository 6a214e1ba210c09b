/*
 * Lets a controller for one domain type be made by naming the type as T, which is passed on to the
 * base as typeof(T).
 */
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class DomainObjectController<T> : DomainObjectController where T : DomainObject
	{
		public DomainObjectController ()
			: base (typeof(T))
		{
		}
	}
}
