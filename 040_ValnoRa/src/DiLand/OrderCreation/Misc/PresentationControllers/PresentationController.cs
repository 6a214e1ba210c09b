/*
 * Base for controllers that drive a tree of presentation categories and items. Subclasses supply
 * the default category and may add actions, creatable types, item creation and a tree of draggable
 * entries. ShowObject hands an item to a domain object controller chosen by its runtime type. Tree
 * entries made by CreateTreeViewItem carry a factory in their Tag; pressing the left button
 * records a start point, and moving far enough with the button held starts a copy drag that
 * carries the factory as "Link" data. UpdateDataRequired tells listeners to reload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers
{
	public abstract class PresentationController
	{
		public abstract PresentationCategory GetDefaultCategory (Session session);

		public event EventHandler UpdateDataRequired;

		/// <summary>
		/// Defaults to false; CreateItem likewise throws unless a subclass overrides it.
		/// </summary>
		public virtual bool SupportsAddItem {
			get { return false; }
		}

		public virtual PresentationCategory CreateCategory (Session session) {
			return new PresentationCategory (session);
		}

		public virtual PresentationItem CreateItem (Session session) {
			throw new NotSupportedException ();
		}

		public ICollection<DomainObjectControllerAction> GetActions ()
		{
			// Builds the collection from whatever AddActions passes to its add callback; the base
			// adds none, so the result is empty.
			return CollectionUtils.CreateFromAction<DomainObjectControllerAction> (AddActions);
		}

		public virtual ICollection<DomainObjectCreableType> GetCreableTypes ()
		{
			return new List<DomainObjectCreableType> ();
		}

		public virtual TreeView GetDraggableItemsControl (Session session)
		{
			// Null means the controller offers no draggable entries.
			return null;
		}

		public virtual PresentationItem GetObject (Session session, Guid globalUniqueId)
		{
			var criterion = new BinaryOperator ("GlobalUniqueId", globalUniqueId);
			// InTransaction evaluation also finds objects created or changed in this session but
			// not yet committed. A missing item, or a match that is not a PresentationItem, gives
			// null.
			return session.FindObject (PersistentCriteriaEvaluationBehavior.InTransaction, typeof(PresentationItem), criterion) as PresentationItem;
		}

		public virtual void ShowObject (DependencyObject owner, PresentationItem item, Action onConfirm)
		{
			CreateDomainObjectController (item).ShowObject (owner, item, onConfirm);
		}

		protected virtual void AddActions (Action<DomainObjectControllerAction> add)
		{
		}

		protected virtual DomainObjectController CreateDomainObjectController (PresentationItem item)
		{
			// The first matching is-check wins, so a type derived from another listed type must
			// come before it. Any type not listed throws NotSupportedException, which ShowObject
			// passes on.
			if (item is PresentationCategory) {
				return new PresentationCategoryController ();
			} else if (item is HomeShippingMethod) {
				return new DomainObjectController<HomeShippingMethod> ();
			} else if (item is PresentationLink) {
				return new PresentationLinkController ();
			} else if (item is ProductSize) {
				return new DomainObjectController<ProductSize> ();
			} else if (item is ProductColor) {
				return new DomainObjectController<ProductColor> ();
			} else if (item is ProductFrame) {
				return new DomainObjectController<ProductFrame> ();
			} else if (item is Event) {
				return new EventController ();
			} else if (item is EventTag) {
				return new EventTagController ();
			} else if (item is ProductTheme) {
				return new ProductThemeController ();
			} else if (item is ProductPageLayout) {
				return new DomainObjectController<ProductPageLayout> ();
			} else if (item is ProductImageBackground) {
				return new ProductImageBackgroundController ();
			} else if (item is ProductColorBackground) {
				return new DomainObjectController<ProductColorBackground> ();
			} else if (item is MultiPageGadgetTheme) {
				return new DomainObjectController<MultiPageGadgetTheme> ();
			} else if (item is KioskServiceType) {
				return new DomainObjectController<KioskServiceType> ();
			} else if (item is ProductCover) {
				return new DomainObjectController<ProductCover>();
			} else if (item is QuickBookTheme) {
				return new QuickBookThemeController ();
			} else if (item is Product3d) {
				return new Product3dController ();
			} else if (item is Doc2PrintProduct) {
				return new Doc2PrintProductController ();
			} else if (item is ItemProduct) {
				return new DomainObjectController<ItemProduct> ();
			} else if (item is Product3dMaterial) {
				return new DomainObjectController<Product3dMaterial> ();
			} else if (item is Product3dColor) {
				return new DomainObjectController<Product3dColor> ();
			} else if (item is ShippingMethod) {
				return new DomainObjectController<ShippingMethod>();
            } else if (item is IDPhotoCardGraphic) {
                return new DomainObjectController<IDPhotoCardGraphic> ();
            } else if (item is ProductPropertyValue) {
                return new DomainObjectController<ProductPropertyValue>();
            } else {
				throw new NotSupportedException ();
			}
		}

		protected TreeViewItem CreateTreeViewItem (string header, Func<Session, PresentationItem> createPresentationItemFunc)
		{
			// The factory, not a finished item, goes in the Tag so the drop target can create the
			// item in its own session.
			var item = new TreeViewItem { Header = header, Tag = createPresentationItemFunc };
			item.PreviewMouseLeftButtonDown += WhenPreviewMouseLeftButtonDown;
			item.MouseMove += WhenMouseMove;
			return item;
		}

		protected virtual void OnUpdateDataRequired ()
		{
			// Listeners are called through DelegateUtils.InvokeAsync, not by raising the event
			// directly.
			DelegateUtils.InvokeAsync(UpdateDataRequired, this, EventArgs.Empty);
		}

		/// <summary>
		/// Shared by every tree entry this controller creates, and overwritten on each left-button
		/// press.
		/// </summary>
		private Point startPosition;

		private void WhenMouseMove (object sender, MouseEventArgs e)
		{
			var mousePos = e.GetPosition (null);
			// Both points are taken relative to the same root, so the difference measures the
			// drag.
			var diff = startPosition - mousePos;

			if (e.LeftButton == MouseButtonState.Pressed) {
				// The drag starts once either axis passes the system minimum; with a minimum of 4
				// pixels, a 5-pixel horizontal move while pressed is enough.
				if (Math.Abs (diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs (diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
					var tivm = (TreeViewItem)e.Source;
					var data = new DataObject ("Link", tivm.Tag);
					// The drag is offered only as a copy, so the entry stays in the source tree.
					DragDrop.DoDragDrop (tivm, data, DragDropEffects.Copy);
				}
			}
		}

		private void WhenPreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e)
		{
			startPosition = e.GetPosition (null);
		}
	}
}
