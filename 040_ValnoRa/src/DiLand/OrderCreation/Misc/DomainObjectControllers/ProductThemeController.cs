/*
 * Holds small controllers for several domain types. ProductThemeController offers a layout action
 * that opens one dialog with a tab for each page layout group of the theme. Each tab edits that
 * group's page layout presentation category, and new entries in it are ProductPageLayout objects.
 * The event photo search schema controller asks the server to export photos after each change. The
 * other controllers only name the property shown for each item or add nothing to the base
 * controller.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	public class ProductThemeController : DomainObjectController<ProductTheme>
	{
		public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner,
			DomainObject obj)
		{
			var result = new List<EditObjectPropertiesAction>();
			var locManager = NavigationUtils.GetViewNavigator<OrderViewState>(owner).ViewState.LocManager;

			var theme = (ProductTheme) obj;
			result.Add(new EditObjectPropertiesAction("layout", delegate
			{
				var tc = new TabControl();
				foreach (var group in theme.PageLayoutGroups)
				{
					// A missing category is created in the group's session before the tab is
					// built, so every tab's editor has a category to work on.
					if (group.PageLayoutPresentationCategory == null)
					{
						group.PageLayoutPresentationCategory = new PresentationCategory(group.Session);
					}
					tc.Items.Add(new TabItem
					             	{
										Header = group.Group,
										Content = new EditPresentationCategoryView(
											new SimplePresentationController(group.PageLayoutPresentationCategory, s => new ProductPageLayout(s)),
											group.UnitOfWork)
					             	});
				}
				// The close callback does nothing, so the tab edits stay pending in each group's
				// unit of work.
				ViewUtils.OpenDialog(owner, "Layout", tc, () => { });
			}));
			return result;
		}
	}

    public class OrderOperatorController : DomainObjectController<OrderOperator>
	{
		public override string GetDisplayMemberPath()
		{
			return "Name";
		}
	}

	public class OrderTagController : DomainObjectController<OrderTag>
	{
		public override string GetDisplayMemberPath()
		{
			return "Value";
		}
	}

	public class WatchFolderController : DomainObjectController<WatchFolder>
	{
		public override string GetDisplayMemberPath()
		{
			return "Directory";
		}
	}

	public class EventPhotoSearchSchemaController : DomainObjectController<EventPhotoSearchSchema>
	{
		public override string GetDisplayMemberPath()
		{
			return "FullName";
		}

		public override void OnObjectChanged(DomainObject obj)
		{
			base.OnObjectChanged(obj);

			// The photo export runs after the base change handling, on every change to a schema.
			DiLandApp.Core.Server.ExportPhotos();
		}
	}

	public class EventTagController : DomainObjectController<EventTag>
	{
	}

	public class EventPhotographerController : DomainObjectController<EventPhotographer>
	{
	}
}
