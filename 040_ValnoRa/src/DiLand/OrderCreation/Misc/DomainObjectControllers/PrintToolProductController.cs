/*
 * Decides which edit actions and property views the configuration screens offer for print-tool
 * products, QuickBook themes, product image backgrounds and gadget product pages, and supplies two
 * comparers for sorting products. Each controller's GetObjectActions builds a list of
 * EditObjectPropertiesAction entries. Each entry's delegate opens a dialog on the owner through
 * ViewUtils.OpenDialog, and creates any missing PresentationCategory beforehand so the editor has
 * something to bind. Flags on DiLandApp.Core.SystemSettings and Features decide which actions
 * appear. The comparers collect per-criterion results in priority order and return the first
 * nonzero one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using System;
using Flexy = ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    // -------

    public class PrintToolProductController : ProductController
    {
        #region Properties

        public override bool CanCreateNewObjects
        {
            get
            {
                // New products can be created only on a IXVONO QuickLab system; deleting and
                // duplicating are always off.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    return true;
                }

                return false;
            }
        }

        public override bool CanDeleteObjects
        {
            get { return false; }
        }

        public override bool CanDuplicateObjects
        {
            get { return false; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Actions depend on the product's concrete type and its Supports… flags, so one product
        /// can collect several groups: frames for gadgets, models for QuickBooks, and template plus
        /// biometric actions for passport photos. Products matching none of these get an empty
        /// list.
        /// </summary>
        public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj)
        {
            var list = new List<EditObjectPropertiesAction>();

            var locManager = NavigationUtils.GetViewNavigator<Navigation.OrderViewState>(owner).ViewState.LocManager;

            var product = (Product)obj;
            var pageSize = Settings.GetSettings(product.Session);

            if (product is GadgetProduct && product.SupportsFrames)
            {
                list.Add(new EditObjectPropertiesAction("S_Config_Products_Frames", x =>
                        {
                            // The category is created on first use in the product's own session,
                            // so the frames editor opened below never receives null.
                            if (null == product.FramePresentationCategory)
                            {
                                product.FramePresentationCategory = new PresentationCategory(product.Session);
                            }

                            // The editor works in the product's UnitOfWork, the same one the
                            // product itself belongs to.
                            var pv = new Navigation.Views.EditPresentationCategoryView(new Misc.PresentationControllers.ProductFramePresentationController(product.FramePresentationCategory), product.UnitOfWork);
                            // The apply callback is empty, so nothing beyond what the view itself
                            // does runs when the dialog is confirmed.
                            Navigation.ViewUtils.OpenDialog(owner, "S_Config_Products_Frames", pv, () =>
                                {
                                }, null);
                        }
                    ));
            }

            if (product is QuickBookProduct)
            {
                // The delegate passed ahead of the title ties this action to
                // SupportsDalvoVikFlexyLayoutMode.
                list.Add(new EditObjectPropertiesAction(() => product.SupportsDalvoVikFlexyLayoutMode, "S_Config_Products_QuickBookModels", x =>
                {
                    // Created lazily in the product's session, as for frames, so the model editor
                    // always gets a category.
                    if (null == product.QuickBookModelPresentationCategory)
                    {
                        product.QuickBookModelPresentationCategory = new PresentationCategory(product.Session);
                    }

                    // CanAddItem is false, so the editor does not offer adding models; the factory
                    // tells the controller how to build a QuickBookTheme in a given session.
                    var pv = new Navigation.Views.EditPresentationCategoryView(new Misc.PresentationControllers.QuickBookThemePresentationController(product.QuickBookModelPresentationCategory, s => new QuickBookTheme(s)) { CanAddItem = false }, product.UnitOfWork);
                    Navigation.ViewUtils.OpenDialog(owner, "S_Config_Products_QuickBookModels", pv, () =>
                    {
                    }, null);
                }));
            }

            // Both the biometric flag and the PassportPhotoProduct type are required; the template
            // action is also gated on the templates file existing, while the biometric action is
            // always added in this block.
            if (product.SupportsPassportPhotosBiometricData && product is PassportPhotoProduct)
            {
                if (DiLandApp.Core.FileSystemEntries.PassportPhotosFile.Exists)
                {
                    // The title is fetched once: the lowercased form labels the action, and the
                    // original form titles the dialog.
                    var titleLoadFromTemplate = LocManager.GetString("S_Config_Products_PassportPhotos_LoadFromTemplate");

                    list.Add(new EditObjectPropertiesAction(titleLoadFromTemplate.ToLower(), x =>
                    {
                        // Each chooser entry pairs a label of the form "EnglishName - DisplayName"
                        // with its document, for example "Norway - Passport"; the chooser is told
                        // to display the "Name" member.
                        List<NameValue<string, PassportPhotoDocument>> availableItemsSource = new List<NameValue<string, PassportPhotoDocument>>();
                        // The templates file is read each time the action is invoked, not when the
                        // action list is built, so changes to the file show up on the next use.
                        var countries = DomainHelper.GetInternationalPassportPhotos(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
                        foreach (var country in countries)
                        {
                            foreach (var doc in country.Documents)
                            {
                                availableItemsSource.Add(new NameValue<string, PassportPhotoDocument>(country.EnglishName + " - " + doc.DisplayName, doc));
                            }
                        }

                        ChooserProcessView pv = new ChooserProcessView(availableItemsSource, "Name", null, false, null);
                        Navigation.ViewUtils.OpenDialog(
                            owner,
                            titleLoadFromTemplate,
                            pv,
                            () =>
                            {
                                // apply
                                var nameValue = pv.SelectedItem as NameValue<string, PassportPhotoDocument>;
                                var doc = nameValue.Value;
                                var props = doc.Props;

                                var passport = product as PassportPhotoProduct;
                                // The product is renamed to the chosen label, overwriting any name
                                // the user had given it.
                                passport.Name = nameValue.Name;
                                var quantity = props.GetProperty<int>("Quantity", 0);
                                // A positive Quantity lays the photos out in one row; for example,
                                // Quantity 4 gives 1 row × 4 columns. A missing or zero Quantity
                                // falls back to a 2 × 2 sheet.
                                if (quantity > 0)
                                {
                                    passport.Rows = 1;
                                    passport.Columns = quantity;
                                }
                                else
                                {
                                    passport.Rows = 2;
                                    passport.Columns = 2;
                                }
                                // Width and height fall back to 35 mm × 45 mm when the template
                                // lacks them, while every face and eye measurement falls back to
                                // 0.
                                passport.WidthInMm = props.GetProperty<double>("Width", 35);
                                passport.HeightInMm = props.GetProperty<double>("Height", 45);
                                passport.FaceHeightInMm = props.GetProperty<double>("FaceHeight", 0);
                                passport.MaxFaceHeightInMm = props.GetProperty<double>("MaxFaceHeight", 0);
                                passport.FaceWidthInMm = props.GetProperty<double>("FaceWidth", 0);
                                passport.MaxFaceWidthInMm = props.GetProperty<double>("MaxFaceWidth", 0);
                                passport.EyesToBottomDistanceInMm = props.GetProperty<double>("EyesToBottomDistance", 0);
                                passport.FacePositionFromTopInMm = props.GetProperty<double>("FacePositionFromTop", 0);
                                passport.MaxEyesToBottomDistanceInMm = props.GetProperty<double>("MaxEyesToBottomDistance", 0);
                                // Called after the bulk assignment so that views bound to the
                                // product pick up all of the new values.
                                passport.RaisePropertyChangeForAllProperties();
                            },
                            null);
                    }));
                }

                list.Add(new EditObjectPropertiesAction("S_Config_Products_PassportPhotosBiometricData", x =>
                    {
                        // The comma-separated list names the product properties the biometric
                        // dialog shows.
                        EditObjectPropertiesProcessView pv = new EditObjectPropertiesProcessView(owner, product, "FaceType,FaceHeightInMm,MaxFaceHeightInMm,FaceWidthInMm,MaxFaceWidthInMm,EyesToBottomDistanceInMm,MaxEyesToBottomDistanceInMm,ExpectedPassportBackground");
                        Navigation.ViewUtils.OpenDialog(owner, "S_Config_Products_PassportPhotosBiometricData", pv, () =>
                        {
                        });
                    }
                    ));
            }

            return list;
        }

        /// <summary>
        /// Left empty, so this controller contributes no extra controller-level actions beyond what
        /// the base class provides.
        /// </summary>
        protected override void AddActions(Action<DomainObjectControllerAction> add)
        {
        }

        /// <summary>
        /// The object's property view gets the system-dependent field set plus the actions built by
        /// GetObjectActions for the same owner and object.
        /// </summary>
        protected override FrameworkElement CreateObjectView(DependencyObject owner, DomainObject obj)
        {
            // Brameren lab systems show a different property field set from other systems.
            string fields = DiLandApp.Core.SystemSettings.IsBramerenLab ? obj.GetBramerenLabFields() : obj.GetPrintToolFields();
            return new EditObjectPropertiesProcessView(owner, obj, fields, GetObjectActions(owner, obj));
        }
        #endregion
    }

    // -------

    public class ProductComparer : System.Collections.IComparer, System.Collections.Generic.IComparer<Product>
    {
        /// <summary>
        /// The non-generic overload casts both arguments and delegates, so passing anything other
        /// than a Product throws InvalidCastException.
        /// </summary>
        public System.Int32 Compare(object a, object b)
        {
            var aa = (Product)a;
            var bb = (Product)b;
            return Compare(aa, bb);
        }

        /// <summary>
        /// Criteria are compared in order: type name, then case-insensitive name for gadgets, then
        /// output-channel sizes, then case-insensitive name. For two products of the same type
        /// whose channels have MinHeightInMm 100 and 150, the result is -50, so the first sorts
        /// earlier.
        /// </summary>
        public System.Int32 Compare(Product p1, Product p2)
        {
            List<int> criteria = new List<int>();

            // Type
            criteria.Add(string.Compare(p1.GetType().Name, p2.GetType().Name));

            // Name
            if (p1 is GadgetProduct)
            {
                criteria.Add(string.Compare(p1.Name, p2.Name, true));
            }

            // sizes
            var pp1 = p1.DefaultOutputProfileChannel;
            var pp2 = p2.DefaultOutputProfileChannel;
            // Sizes count only when both channels exist and are different instances, because the
            // same instance would give zero for every size anyway.
            if (pp1 != null && pp2 != null && (!object.ReferenceEquals(pp1, pp2)))
            {
                // Each value is cast to int before subtracting, so fractions of a millimetre are
                // dropped; for example, 100.7 and 100.2 both become 100 and tie.
                criteria.Add((int)pp1.MinHeightInMm - (int)pp2.MinHeightInMm);
                criteria.Add((int)pp1.MinWidthInMm - (int)pp2.MinWidthInMm);
                criteria.Add((int)pp1.MaxWidthInMm - (int)pp2.MaxWidthInMm);
            }

            // name
            criteria.Add(string.Compare(p1.Name, p2.Name, true));

            // use first non-zero result
            return criteria.FirstOrDefault(x => x != 0);
        }
    }

    // -------

    public class ProductComparerByOutputProfileName : System.Collections.IComparer, System.Collections.Generic.IComparer<Product>
    {
        public System.Int32 Compare(object a, object b)
        {
            var aa = (Product)a;
            var bb = (Product)b;
            return Compare(aa, bb);
        }

        /// <summary>
        /// Same chain as ProductComparer, but first ordered by the channel's source name and then
        /// the output profile name, so products group by profile before type, name and size.
        /// </summary>
        public System.Int32 Compare(Product p1, Product p2)
        {
            List<int> criteria = new List<int>();

            // source of output profile
            if (p1.DefaultOutputProfileChannel != null && p2.DefaultOutputProfileChannel != null)
            {
                criteria.Add(string.Compare(p1.DefaultOutputProfileChannel.GetDisplaySourceName(false), p2.DefaultOutputProfileChannel.GetDisplaySourceName(false)));
            }

            // output profile name
            criteria.Add(string.Compare(p1.DefaultOutputProfileName, p2.DefaultOutputProfileName));

            // Type
            criteria.Add(string.Compare(p1.GetType().Name, p2.GetType().Name));

            // Name
            if (p1 is GadgetProduct)
            {
                criteria.Add(string.Compare(p1.Name, p2.Name, true));
            }

            // sizes
            var pp1 = p1.DefaultOutputProfileChannel;
            var pp2 = p2.DefaultOutputProfileChannel;
            if (pp1 != null && pp2 != null && (!object.ReferenceEquals(pp1, pp2)))
            {
                criteria.Add((int)pp1.MinHeightInMm - (int)pp2.MinHeightInMm);
                criteria.Add((int)pp1.MinWidthInMm - (int)pp2.MinWidthInMm);
                criteria.Add((int)pp1.MaxWidthInMm - (int)pp2.MaxWidthInMm);
            }

            // name
            criteria.Add(string.Compare(p1.Name, p2.Name, true));

            // use first non-zero result
            return criteria.FirstOrDefault(x => x != 0);
        }
    }

    // -------

  public class ProductImageBackgroundController : DomainObjectController<ProductImageBackground>
  {
    /// <summary>
    /// Returns a single details action, or an empty list when the system is an IXVONO print-tool
    /// family product.
    /// </summary>
    public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj)
    {
      List<EditObjectPropertiesAction> actions = new List<EditObjectPropertiesAction>();

      // details
      bool showDetails = true;
      if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) showDetails = false;

      if (showDetails)
      {
        actions.Add(
          new EditObjectPropertiesAction("S_Config_OrderableObjectDetails", x =>
            {
              // The field string matches the one QuickBookThemeController uses for its details
              // dialog.
              EditObjectPropertiesProcessView epv = new EditObjectPropertiesProcessView(owner, obj, "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag");
              Navigation.ViewUtils.OpenDialog(owner, "S_Config_OrderableObjectDetails", epv, () =>
                {
                });
            }
            ));
      }

      return actions;
    }
  }


  // -------

  public class QuickBookThemeController : DomainObjectController<QuickBookTheme>
  {
    /// <summary>
    /// A theme whose Model has content gets only the text-edit action, because of the early return.
    /// Otherwise it gets details (unless the system is a print-tool family product), backgrounds,
    /// and graphics when the IDPhotoCardGraphicThemes feature is on.
    /// </summary>
    public override ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, DomainObject obj)
    {
      var theme = (QuickBookTheme)obj;
      var pageSize = Settings.GetSettings(theme.Session);
      List<EditObjectPropertiesAction> actions = new List<EditObjectPropertiesAction>();

      // details
      bool showDetails = true;
      if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) showDetails = false;

      if (StringUtils.HasContent(theme.Model))
      {
        actions.Add(
          new EditObjectPropertiesAction("S_Texts_Edit", x =>
            {
              // Finds the product whose QuickBook model category holds this exact theme instance,
              // compared by reference; the result is null if no product contains it.
              var product = DomainHelper.GetAllProducts(obj.Session).FirstOrDefault(p => p.QuickBookModelPresentationCategory != null && !object.ReferenceEquals(null, p.QuickBookModelPresentationCategory.GetAllChildrenByType<QuickBookTheme>(false).FirstOrDefault(q => object.ReferenceEquals(q, theme))));
              // Model is parsed as XML, so malformed content throws from XElement.Parse before any
              // dialog opens.
              var model = new Flexy.FlexyComposition(System.Xml.Linq.XElement.Parse(theme.Model));

              // convert the RefId back to file when editing in the Design Tool
              foreach (var page in model.Pages)
              {
                foreach (var item in page.Items.OfType<Flexy.FlexyImage>().Where(z => z.ImageSource == Flexy.FlexyImageSource.File))
                {
                  item.ImageRefId = null;
                }
              }

              var content = new Navigation.Views.ModifyFlexyCompositionView(product, model);
              // On confirm, the edited composition's ModelResult replaces the theme's stored
              // Model.
              Navigation.ViewUtils.OpenDialog(owner, string.Empty, content, () =>
              {
                theme.Model = content.ModelResult;
              });
            }
            ));
        // The early return keeps details, backgrounds and graphics from appearing for themes that
        // already have a model.
        return actions;
      }


      if (showDetails)
      {
        actions.Add(
          new EditObjectPropertiesAction("S_Config_OrderableObjectDetails", x =>
            {
              EditObjectPropertiesProcessView epv = new EditObjectPropertiesProcessView(owner, obj, "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag");
              Navigation.ViewUtils.OpenDialog(owner, "S_Config_OrderableObjectDetails", epv, () =>
                {
                });
            }
            ));
      }

      actions.Add(
        new EditObjectPropertiesAction("S_Config_Products_Backgrounds", x =>
          {
            // Two tabs are shown: backgrounds for this theme only, and the shared defaults held by
            // the settings object. Both categories are created in the theme's UnitOfWork if they
            // are missing.
            System.Windows.Controls.TabControl tc = new System.Windows.Controls.TabControl();
            if (null == theme.BackgroundPresentationCategory)
            {
              theme.BackgroundPresentationCategory = new PresentationCategory(theme.UnitOfWork);
            }
            // pageSize is the settings object for the theme's session, so opening this dialog on
            // any theme can create the shared default category.
            if (null == pageSize.DefaultBackgroundPresentationCategory)
            {
              pageSize.DefaultBackgroundPresentationCategory = new PresentationCategory(theme.UnitOfWork);
            }

            tc.Items.Add(new System.Windows.Controls.TabItem { Header = LocManager.GetString("S_Config_Products_Backgrounds_ThisThemeOnly"), Content = new Navigation.Views.EditPresentationCategoryView(new Misc.PresentationControllers.ProductBackgroundPresentationController(theme.BackgroundPresentationCategory), theme.UnitOfWork) });
            tc.Items.Add(new System.Windows.Controls.TabItem { Header = LocManager.GetString("S_Config_Products_Backgrounds_Default"), Content = new Navigation.Views.EditPresentationCategoryView(new Misc.PresentationControllers.ProductBackgroundPresentationController(pageSize.DefaultBackgroundPresentationCategory), theme.UnitOfWork) });

            Navigation.ViewUtils.OpenDialog(owner, "S_Config_Products_Backgrounds", tc, () =>
            {
            });

          }
          ));

      if (DiLandApp.Core.Features.IDPhotoCardGraphicThemes)
      {
        actions.Add(
          new EditObjectPropertiesAction("S_Config_Products_Graphics", x =>
            {
              int numberOfIDPhotoCardGraphics = Misc.DomainObjectControllers.ProductController.NumberOfIDPhotoCardGraphics;

              System.Windows.FrameworkElement content = null;
              if (null == theme.IDPhotoCardGraphicPresentationCategory)
              {
                theme.IDPhotoCardGraphicPresentationCategory = new PresentationCategory(theme.UnitOfWork);
              }
              // The name is reset to "Default" every time the action runs, even on an existing
              // category.
              theme.IDPhotoCardGraphicPresentationCategory.Name = "Default";

              // A count from 1 to 13 shows a property grid with fields IDPhotoCardGraphic1 through
              // N; for example, 3 gives
              // "IDPhotoCardGraphic1,IDPhotoCardGraphic2,IDPhotoCardGraphic3". Any other count,
              // including 0, uses the generic category editor.
              if (Enumerable.Range(1, 13).Contains(numberOfIDPhotoCardGraphics))
              {
                string fields = string.Join(",", Enumerable.Select(Enumerable.Range(1, numberOfIDPhotoCardGraphics), thisPageNumber => "IDPhotoCardGraphic" + thisPageNumber));
                content = new EditObjectPropertiesProcessView(owner, theme.IDPhotoCardGraphicPresentationCategory, fields);
              }
              else
              {
                content = new Navigation.Views.EditPresentationCategoryView(new Misc.PresentationControllers.IDPhotoCardGraphicPresentationController(theme.IDPhotoCardGraphicPresentationCategory), theme.UnitOfWork);
              }
              Navigation.ViewUtils.OpenDialog(owner, "S_Config_Products_Graphics", content, () =>
              {
              });
            }
            ));

      }


      return actions;
    }
  }


  // -------

    public class GadgetProductPageController : AggregatedDomainObjectController<GadgetProductPage, Product>
    {
        #region Properties

        /// <summary>
        /// The page type this controller both filters on in GetItems and assigns in CreateObject.
        /// </summary>
        readonly GadgetProductPageType gadgetProductPageType;
        readonly Product product;

        #endregion

        /// <summary>
        /// The base controller receives the product and a selector for its GadgetProductPages
        /// collection; this subclass narrows that collection to one page type.
        /// </summary>
        public GadgetProductPageController(Product product, GadgetProductPageType gadgetProductPageType) : base(product, parent => parent.GadgetProductPages)
        {
            this.product = product;
            this.gadgetProductPageType = gadgetProductPageType;
        }

        /// <summary>
        /// The new page is stamped with the controller's page type; a page of another type would be
        /// filtered out by GetItems and would not appear in the list.
        /// </summary>
        public override DomainObject CreateObject(DependencyObject owner, Session session, Func<Session, DomainObject> func)
        {
            var item = (GadgetProductPage)base.CreateObject(owner, session, func);
            item.PageType = gadgetProductPageType;
            return item;
        }

        public override IList GetItems(Session session)
        {
            // Only pages of the controller's type are returned, materialized into a List so the
            // result satisfies IList.
            return base.GetItems(session).Cast<GadgetProductPage>().Where(p => p.PageType == gadgetProductPageType).ToList();
        }
    }
}
