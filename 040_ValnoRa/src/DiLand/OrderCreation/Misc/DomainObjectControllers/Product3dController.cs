/*
 * Supplies the two configuration actions offered for a Product3d: one opens a dialog that edits a
 * fixed set of its properties, the other opens a tabbed dialog that edits its material category.
 * Both lambdas capture the owner and the product given to GetObjectActions, so they act on that
 * object whenever the action is run later.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Ink;
	using System.Windows.Media.Animation;

	using static ValnoRa.Base.Lang;
	using ValnoRa.DiLand.Library.Domain;
    using ProcessView;
    using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.Navigation;

    /// <summary>
    /// <para>Gestisce le operazioni relative all'oggetto Product3d.</para>
    /// <para>Product3d controller.</para>
    /// </summary>
    class Product3dController : DomainObjectController<Product3d> {
        /// <summary>
        /// Restituisce la lista di azioni per la modifica di Product3d
        /// </summary>
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj) {
            // The cast throws InvalidCastException when obj is not a Product3d.
            Product3d product3d = (Product3d)obj;
            Settings settings = Settings.GetSettings(product3d.Session);

            return new List<EditObjectPropertiesAction>() {
                new EditObjectPropertiesAction("S_Config_OrderableObjectDetails", (x) => {
                    // The fields to edit are passed as one string; its layout is read by
                    // EditObjectPropertiesProcessView.
                    var view = new EditObjectPropertiesProcessView(owner, obj, "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag");
                    ViewUtils.OpenDialog(owner, "S_Config_OrderableObjectDetails", view, () => { });
                }),

                new EditObjectPropertiesAction("materiali", (x) => {
                    TabControl tabControl = new TabControl();
                    // The material category is created on first use, in the product's own unit of
                    // work, so the editor always has a category to bind to; it stays assigned even
                    // if no material is added.
                    if (product3d.MaterialPresentationCategory == null) {
                        product3d.MaterialPresentationCategory = new PresentationCategory(product3d.UnitOfWork);
                    }
                    // New material entries come from the factory lambda, which builds each
                    // Product3dMaterial in the session it is handed.
                    tabControl.Items.Add(new TabItem() {
                        Header = LocManager.GetString("Materiali"),
                        Content = new EditPresentationCategoryView(new SimplePresentationController(product3d.MaterialPresentationCategory, (session) => { return new Product3dMaterial(session); }), product3d.UnitOfWork)
                    });
                    // An empty callback is passed, so this code takes no further step of its own
                    // after the dialog.
                    ViewUtils.OpenDialog(owner, "Materiali", tabControl, () => { });
                }),
            };
        }
    }
}
