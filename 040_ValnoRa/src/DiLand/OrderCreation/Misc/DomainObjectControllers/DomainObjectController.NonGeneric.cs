/*
 * Serves as the non-generic base that tells views how to list, sort, create, show and edit
 * persistent objects of the single type passed to the constructor. Names, grid columns, sort field
 * and help text come from the DomainObjectAttribute on that type, read by reflection on every
 * call. Public methods delegate to virtual hooks such as AddActions, GetFields, GetItemsOperator
 * and GetCreableTypes, so subclasses change behaviour by overriding those. Items load as an XPO
 * XPCollection and single objects by GlobalUniqueId. Showing an object opens a dialog whose field
 * list and extra actions depend on product flags in the system settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;
using System.Reflection;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    public class DomainObjectController
    {
        /// <summary>
        /// The persistent type this controller serves; every attribute lookup, property lookup and
        /// XPO query uses it.
        /// </summary>
        readonly Type objectType;

        /// <summary>
        /// Protected, so only subclasses can create a controller, each binding it to one type.
        /// </summary>
        protected DomainObjectController(Type objectType)
        {
            this.objectType = objectType;
        }

        /// <summary>
        /// Raised only through OnRefreshRequested, which subclasses call when listeners should
        /// reload.
        /// </summary>
        public event EventHandler RefreshRequested;

        public virtual bool CanCreateNewObjects
        {
            get { return true; }
        }

        public virtual bool CanDeleteObjects
        {
            get { return true; }
        }

        public virtual bool CanDuplicateObjects
        {
            get { return false; }
        }

        /// <summary>
        /// The default ignores owner and just runs the supplied factory with the given session;
        /// overrides can add dialogs or setup around creation.
        /// </summary>
        public virtual DomainObject CreateObject(DependencyObject owner, Session session, Func<Session, DomainObject> func)
        {
            return func(session);
        }

        public ICollection<DomainObjectControllerAction> GetActions()
        {
            // AddActions receives the add callback; the base AddActions adds nothing, so the base
            // returns no actions.
            return CollectionUtils.CreateFromAction<DomainObjectControllerAction>(AddActions);
        }
        
        /// <summary>
        /// Null means no custom ordering is supplied.
        /// </summary>
        public virtual IComparer GetComparer()
        {
            return null;
        }

        public virtual string GetDataTemplate()
        {
            return null;
        }

        public virtual string GetDefaultSortField()
        {
            // Requires objectType to carry DomainObjectAttribute, because the attribute lookup
            // yields null otherwise and this member access would then throw.
            return GetDomainObjectAttribute().DefaultSortField;
        }

        public virtual string GetDisplayMemberPath()
        {
            return "Name";
        }

        public DomainFieldAttribute GetFieldByName(string name)
        {
            // GetProperty returns null for an unknown name, so name must be a public property of
            // objectType.
            PropertyInfo prop = this.objectType.GetProperty(name);
            // Inherited attributes count; the result is null when the property has no
            // DomainFieldAttribute.
            return prop.GetCustomAttributes(typeof(DomainFieldAttribute), true).FirstOrDefault() as DomainFieldAttribute;
        }

        public virtual List<NameValue<string, Func<IList, IList>>> GetFilterItems()
        {
            return new List<NameValue<string, Func<IList, IList>>>();
        }

        public ICollection<string> GetGridFields()
        {
            // Splits on commas without trimming, so "Name,Price" gives "Name" and "Price", but
            // "Name, Price" gives "Name" and " Price".
            return GetDomainObjectAttribute().GridFields.Split(',');
        }

        public string GetHelpMessage()
        {
            return GetDomainObjectAttribute().HelpMessage;
        }

        public virtual IList GetItems(Session session)
        {
            // GetItemsOperator returns null by default, which loads every object of the type.
            return new XPCollection(session, objectType, GetItemsOperator());
        }

        public virtual DomainObject GetObject(Session session, Guid globalUniqueId)
        {
            // InTransaction evaluation also finds objects changed but not yet committed in this
            // session; the result is null when no object has that id.
            return (DomainObject)session.FindObject(PersistentCriteriaEvaluationBehavior.InTransaction, objectType, new BinaryOperator("GlobalUniqueId", globalUniqueId));
        }

        public ICollection<DomainObjectControllerObjectAction> GetObjectActions()
        {
            return CollectionUtils.CreateFromAction<DomainObjectControllerObjectAction>(AddObjectActions);
        }

        /// <summary>
        /// Only OrderableObject and HomeShippingMethod get extra edit actions here; any other
        /// object yields an empty list.
        /// </summary>
        public virtual ICollection<EditObjectPropertiesAction> GetObjectActions(DependencyObject owner, global::ValnoRa.DiLand.Library.Domain.DomainObject obj)
        {
            var col = new List<EditObjectPropertiesAction>();

            // Product families where IsIxvonoPrintToolFamilyProduct is set get no details dialog for
            // orderable objects.
            bool showOD = true;

            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
                showOD = false;
            }

            if (obj is OrderableObject)
            {
                if (showOD)
                {
                    col.Add(new EditObjectPropertiesAction("S_Config_OrderableObjectDetails", x =>
                                                                                                                  {
                                                                                                                      var control = new EditObjectPropertiesProcessView(owner, obj, "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag", null);
                                                                                                                      ViewUtils.OpenDialog(owner, "S_Config_OrderableObjectDetails", control, () => { }, null, null);
                                                                                                                  }));
                }
            }

            if (obj is HomeShippingMethod)
            {
                var priceLocmanager = NavigationUtils.GetViewNavigator<OrderViewState>(owner).ViewState.LocManager;
                HomeShippingMethod method = (HomeShippingMethod)obj;

                global::ValnoRa.DiLand.Library.Domain.Settings.GetSettings(method.Session);

                col.Add(new EditObjectPropertiesAction("S_Config_Products_Prices", x =>
                                                                                                                   {
                                                                                                                       // The price editor works in the method's own
                                                                                                                       // UnitOfWork, so its edits share that transaction.
                                                                                                                       var control = new EditDomainObjectsView(new HomeShippingMethodPriceController(method), method.UnitOfWork);
                                                                                                                       ViewUtils.OpenDialog(owner, "S_Config_Products_Prices", control, () => { }, null, null);
                                                                                                                   }));
            }



            return col;
        }

        public string GetObjectName()
        {
            return GetDomainObjectAttribute().Name;
        }

        public virtual void OnObjectChanged(DomainObject obj)
        {
        }

        /// <summary>
        /// Exposes the protected GetCreableTypes hook to outside callers.
        /// </summary>
        public ICollection<DomainObjectCreableType> PubGetCreableTypes()
        {
            return GetCreableTypes();
        }

        public virtual void ShowObject(DependencyObject owner, DomainObject obj, Action onConfirm)
        {
            // The dialog title is the attribute Name, its help text the attribute HelpMessage;
            // onConfirm is handed to the dialog.
            ViewUtils.OpenDialog(owner, GetObjectName(), GetHelpMessage(), CreateObjectView(owner, obj), onConfirm, null);
        }

        protected virtual void AddActions(Action<DomainObjectControllerAction> add)
        {
        }

        protected virtual void AddObjectActions(Action<DomainObjectControllerObjectAction> add)
        {
        }

        protected virtual FrameworkElement CreateObjectView(DependencyObject owner, DomainObject obj)
        {
            // A non-null GetFields from a subclass wins outright, and no product flag is then
            // consulted.
            string fields = GetFields();

            if (fields == null)
            {
                // The object's own field list is the fallback when no product flag below matches.
                fields = obj.GetFields();
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    fields = obj.GetSLProFields();
                }

                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
                {
                    // Later checks override earlier ones, so the last matching setting wins.
                    // BramerenLab beats AlviVik, which beats QuickLabButNotSLPro, which beats
                    // QuickLab. These product field sets apply only when GetFields returns null.
                    fields = obj.GetPrintToolFields();
                }

                if(DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    fields = obj.GetAlviVikFields();
                }

                if(DiLandApp.Core.SystemSettings.IsBramerenLab)
                {
                    fields = obj.GetBramerenLabFields();
                }
            }

            // The per-type actions from GetObjectActions(owner, obj) are attached to the edit
            // view.
            return new EditObjectPropertiesProcessView(owner, obj, fields, GetObjectActions(owner, obj));
        }

        protected virtual ICollection<DomainObjectCreableType> GetCreableTypes()
        {
            // By default only the controller's own type can be created.
            return new List<DomainObjectCreableType>
                       {
                           DomainObjectCreableType.FromType(objectType)
                       };
        }

        protected virtual string GetFields()
        {
            return null;
        }

        protected virtual CriteriaOperator GetItemsOperator()
        {
            return null;
        }

        protected virtual void OnRefreshRequested()
        {
            DelegateUtils.Invoke(RefreshRequested, this, EventArgs.Empty);
        }

        DomainObjectAttribute GetDomainObjectAttribute()
        {
            // Returns null when the type has no DomainObjectAttribute; inherited attributes are
            // included in the search.
            return Attribute.GetCustomAttribute(objectType, typeof (DomainObjectAttribute)) as DomainObjectAttribute;
        }
    }
}
