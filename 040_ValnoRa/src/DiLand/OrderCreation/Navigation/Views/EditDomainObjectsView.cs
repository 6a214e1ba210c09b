/*
 * Lists the domain objects a DomainObjectController supplies and lets the user create, edit,
 * duplicate, delete, test and run controller-defined actions on them. OnApplyTemplate finds the
 * template's list, button panel and optional filter list. Loaded builds the buttons and filters,
 * and UpdateData reloads, filters and sorts the list. Create, edit and duplicate each work in a
 * unit of work from GetNewUnitOfWork, which is committed inside the controller's ShowObject
 * callback; filters and the list are then refreshed. When a master password is set, objects whose
 * type name is in the ProtectedTypes setting ask for it before the action runs.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.Library.Utils;
    using ValnoRa.DiLand.OrderCreation.Controls;
    using ValnoRa.DiLand.OrderCreation.Misc;
    using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.WindowsApp.Components;
    using ValnoRa.DiLand.WindowsApp.Windows;

    #endregion

    public class EditDomainObjectsView : OrderViewBase, ISupportsUpdateData
    {
        #region Constructors

        static EditDomainObjectsView()
        {
            // Points the default style key at this type so that the theme style keyed by
            // EditDomainObjectsView supplies the template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( EditDomainObjectsView ), new FrameworkPropertyMetadata( typeof( EditDomainObjectsView ) ) );
        }

        public EditDomainObjectsView( DomainObjectController controller, UnitOfWork existingUnitOfWork = null ) : base( null )
        {
            this.controller = controller;
            // A refresh request from the controller rebuilds the filters and reloads the list, in
            // the same way as after an edit.
            this.controller.RefreshRequested += this.WhenRefreshRequested;
            // OwnsUnitOfWork on this manager decides two things elsewhere: whether edits get
            // independent or nested units of work, and whether deletes and reloads commit or
            // refresh directly.
            this.viewManager = new UnitOfWorkViewManager( this, existingUnitOfWork, this.UpdateData );

            // Buttons and filters are built on Loaded rather than here because the template parts
            // exist only once OnApplyTemplate has run.
            this.Loaded += this.WhenLoaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // PART_ListBox is used right away. PART_Buttons and PART_FilterListBox may be missing,
            // and InitializeActions, ReloadFilters and OpenFilterByOid check for that.
            this.listBox = (ListBox)this.GetTemplateChild( "PART_ListBox" );
            this.listBox.MouseDoubleClick += this.WhenListBoxMouseDoubleClick;

            // A named data template from resources takes precedence; the display member path is
            // used only when the controller gives no template name.
            string dataTemplateName = this.controller.GetDataTemplate();
            if( dataTemplateName != null )
            {
                this.listBox.ItemTemplate = (DataTemplate)this.FindResource( dataTemplateName );
            }
            else
            {
                this.listBox.DisplayMemberPath = this.controller.GetDisplayMemberPath();
            }

            this.buttons = (ItemsControl)this.GetTemplateChild( "PART_Buttons" );

            this.filterListBox = (ListBox)this.GetTemplateChild( "PART_FilterListBox" );
            if( this.filterListBox != null )
            {
                this.filterListBox.SelectionChanged += this.WhenFilterListBoxSelectionChanged;
            }
        }

        #endregion
        #region Public Methods and Operators

        public void UpdateData()
        {
            if( this.listBox != null )
            {
                // Items are read through the view's own unit of work, not through the per-edit
                // ones.
                IList itemList = this.controller.GetItems( this.viewManager.UnitOfWork );

                DomainObject selectedItem = this.listBox.SelectedItem as DomainObject;
                // When the view owns its unit of work, edits commit through separate units of work
                // (see GetNewUnitOfWork), so the copy of the selected object held here may be
                // stale and is reloaded.
                if( selectedItem != null && this.viewManager.OwnsUnitOfWork )
                {
                    selectedItem.Reload();
                }

                // The filter comes from the selected filter-list entry and runs before sorting;
                // null means the whole list is shown.
                if( this.filter != null )
                {
                    itemList = this.filter( itemList );
                }

                // A controller comparer sorts a copied ArrayList that is bound directly. Otherwise
                // the shared default view of the list is sorted ascending by the controller's
                // default sort field.
                IComparer sorter = this.controller.GetComparer();
                if( sorter != null )
                {
                    var arr = new ArrayList( itemList );
                    arr.Sort( sorter );
                    itemList = arr;
                    this.listBox.ItemsSource = itemList;
                }
                else
                {
                    ICollectionView view = CollectionViewSource.GetDefaultView( itemList );
                    // GetDefaultView returns the same view for the same collection, so clearing
                    // stops sort descriptions piling up over repeated calls.
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add( new SortDescription( this.controller.GetDefaultSortField(), ListSortDirection.Ascending ) );
                    this.listBox.ItemsSource = view;
                }

                // The first row is selected only when nothing is selected and the list is not
                // empty. For example, a filter that leaves 3 items and no selection leads to index
                // 0.
                if( this.listBox.SelectedItem == null && itemList != null && itemList.Count > 0 )
                {
                    this.listBox.SelectedIndex = 0;
                }

                this.listBox.Focus();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Create is bound to Ctrl+N and Delete to the Delete key. Edit, Duplicate and Delete are
        /// enabled only while a row is selected. Test has no guard because TestItem checks for a
        /// Product itself.
        /// </summary>
        protected override void RegisterCommands( CommandRegistry r )
        {
            base.RegisterCommands( r );
            r.Register( "Create", this.CreateItem,
                    new KeyGesture( Key.N, ModifierKeys.Control )
                );

            r.Register( "Edit", this.EditItem, this.CanEditOrDeleteItems );

            r.Register( "Duplicate", this.DuplicateItem, this.CanEditOrDeleteItems );

            r.Register( "Delete", this.DeleteItem, this.CanEditOrDeleteItems,
                    new KeyGesture( Key.Delete )
                );

            r.Register( "Test", this.TestItem );
        }

        #endregion
        #region Methods

        /// <summary>
        /// True only when the list exists and at least one row is selected.
        /// </summary>
        private bool CanEditOrDeleteItems()
        {
            return this.listBox != null && this.listBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The text is a localization key and the icon is loaded from the Metro set as iconName
        /// plus ".png". With a command parameter, the button raises ApplicationCommands.New
        /// carrying the registered command name. Without one, the caller attaches a Click handler.
        /// </summary>
        private Button CreateButton( string text, string iconName, string commandParameter = null )
        {
            var iat = new IconAndText
            {
                    Text = LocManager.GetString( text ),
                    Icon = GetImageHelper.GetImage( "Metro", iconName + ".png" )
            };

            var button = new Button
            {
                    Content = iat,
                    Style = (Style)this.FindResource( "MetroViewButtonStyle2" )
            };

            if( !string.IsNullOrEmpty( commandParameter ) )
            {
                button.Command = ApplicationCommands.New;
                button.CommandParameter = commandParameter;
            }

            return button;
        }

        private void CreateItem()
        {
            // The new object lives in this unit of work, which is committed only if ShowObject
            // invokes its callback.
            UnitOfWork uow = this.GetNewUnitOfWork();

            var creableTypes = this.controller.PubGetCreableTypes();
            if( creableTypes.Count == 1 )
            {
                Func<Session, DomainObject> func = creableTypes.First().Value;
                // A null result means there is nothing to edit, so nothing is shown.
                DomainObject objectToEdit = this.controller.CreateObject( this, uow, func );
                if( objectToEdit != null )
                {
                    // The protection check uses the type of the newly created object.
                    this.OnProtectedObject( objectToEdit, () =>
                        {
                            this.controller.ShowObject( this, objectToEdit, () =>
                                {
                                    // Commit comes first so that ReloadFilters and UpdateData read
                                    // the saved object; listeners are notified afterwards.
                                    uow.CommitChanges();
                                    this.ReloadFilters();
                                    this.UpdateData();
                                    this.controller.OnObjectChanged( objectToEdit );
                                } );
                        } );
                }
            }
            else
            {
                // select type
                var typesList = new List<NameValue<string, object>>();
                foreach( var type in creableTypes )
                {
                    var name = LocManager.GetString( type.Name );
                    typesList.Add( new NameValue<string, object>( name, type.Value, type.GroupPosition ) );
                }

                // Entries are reordered only when at least one has a group position. Missing
                // positions count as 999 and names break ties. Example: positions 2, none, 1 give
                // the order 1, 2, none.
                if( typesList.Any( x => x.GroupPosition.HasValue ) )
                {
                    typesList = typesList.OrderBy( x => x.GroupPosition ?? 999 ).ThenBy( x => x.Name, new AlphanumNameComparer() ).ToList();
                }

                var view = new ChooserProcessView( typesList, "Name" );
                string typeofName = this.controller.GetObjectName();
                ViewUtils.OpenDialog( this, typeofName, view, () =>
                    {
                        // Value holds the factory function taken from the controller's creatable
                        // types.
                        object valFunc = ( ( NameValue<string, object> )view.SelectedItem ).Value;
                        Func<Session, DomainObject> fn =( Func<Session, DomainObject> )valFunc;
                        DomainObject objectToEdit = this.controller.CreateObject( this, uow, fn );
                        if( objectToEdit != null )
                        {
                            Action action = delegate
                            {
                                this.controller.ShowObject( this, objectToEdit, () =>
                                    {
                                        uow.CommitChanges();
                                        this.ReloadFilters();
                                        this.UpdateData();
                                        this.controller.OnObjectChanged( objectToEdit );
                                        // Selects the filter whose result contains the new object,
                                        // so that it appears in the list.
                                        this.OpenFilterByOid( objectToEdit.Oid );
                                    } );
                            };

                            // Uses the same protection rule as OnProtectedObject, applied to the
                            // object just created.
                            bool protect = false;
                            string protectionPass = DiLandApp.Core.SystemSettings.MasterPassword;
                            if( StringUtils.HasContent( protectionPass ) && StringUtils.HasContent( DiLandApp.Core.SystemSettings.ProtectedTypes ) )
                            {
                                foreach( var item in DiLandApp.Core.SystemSettings.ProtectedTypes.Split( ',' ) )
                                {
                                    if( string.Equals( objectToEdit.GetType().Name, item, StringComparison.OrdinalIgnoreCase ) )
                                    {
                                        protect = true;
                                    }
                                }
                            }
                            if( protect )
                            {
                                ViewUtils.ExecuteProtectedAction( this, protectionPass, action );
                            }
                            else
                            {
                                action();
                            }
                        }
                    } );
            }
        }

        /// <summary>
        /// Deletion works in the view's own unit of work, not a new one, and always asks for
        /// confirmation first.
        /// </summary>
        private void DeleteItem()
        {
            DomainObject obj = (DomainObject)this.listBox.SelectedItem;

            if( !obj.CanDelete() )
            {
                ViewUtils.DisplayMessage( this, "S_Config_CannotDeleteSingleItem" );
                return;
            }

            // Related objects must be deleted first. After that, CanDelete is checked again
            // because removing them can change its result.
            if( obj.GetRelatedObjects().Count > 0 )
            {
                ViewUtils.ShowConfirmation( this, "S_Config_DeleteRelatedObjectsIsRequired", () =>
                    {
                        obj.DeleteRelatedObjects();

                        // A borrowed unit of work is left uncommitted here; its owner decides when
                        // to save.
                        if( this.viewManager.OwnsUnitOfWork )
                        {
                            this.viewManager.UnitOfWork.CommitChanges();
                        }
                        if( obj.CanDelete() )
                        {
                            this.DoDeleteItem( obj );
                        }
                        else
                        {
                            ViewUtils.DisplayMessage( this, "S_Config_CannotDeleteSingleItem" );
                        }
                    } );
            }
            else
            {
                ViewUtils.ShowConfirmation( this, "S_Config_DeleteSingleItemConfirmation", delegate
                    {
                        this.DoDeleteItem( obj );
                    } );
            }
        }

        /// <summary>
        /// Loads a fresh copy by GlobalUniqueId into a new unit of work, so the edits do not touch
        /// the list's copy until the callback commits. A null obj does nothing.
        /// </summary>
        private void DisplayItem( DomainObject obj )
        {
            UnitOfWork uow = this.GetNewUnitOfWork();

            if( obj != null )
            {
                DomainObject objectToEdit = this.controller.GetObject( uow, obj.GlobalUniqueId );
                if( objectToEdit != null )
                {
                    new EditObjectPropertiesProcessView( this, objectToEdit, objectToEdit.GetFields() );
                    this.controller.ShowObject( this, objectToEdit, () =>
                        {
                            uow.CommitChanges();
                            this.UpdateData();
                            this.controller.OnObjectChanged( objectToEdit );
                        } );
                }
            }
        }

        /// <summary>
        /// Marks the object deleted and commits only an owned unit of work. The list is reloaded
        /// and the controller notified either way.
        /// </summary>
        private void DoDeleteItem( DomainObject obj )
        {
            obj.Delete();

            if( this.viewManager.OwnsUnitOfWork )
            {
                this.viewManager.UnitOfWork.CommitChanges();
            }

            this.UpdateData();
            this.controller.OnObjectChanged( obj );
        }

        /// <summary>
        /// Protection is checked on the selected source. The copy is made from the object loaded
        /// into uow, and the new object is committed with uow when ShowObject calls back.
        /// </summary>
        private void DuplicateItem()
        {
            UnitOfWork uow = this.GetNewUnitOfWork();
            DomainObject sourceObject = (DomainObject)this.listBox.SelectedItem;

            this.OnProtectedObject( sourceObject, () =>
                {
                    DomainObject obj = this.controller.GetObject( uow, sourceObject.GlobalUniqueId );
                    if( !obj.CanDuplicate() )
                    {
                        ViewUtils.DisplayMessage( this, "S_Texts_OperationNotSupported" );
                        return;
                    }
                    DomainObject objectToEdit = obj.Duplicate();
                    if( objectToEdit != null )
                    {
                        this.controller.ShowObject( this, objectToEdit, () =>
                            {
                                uow.CommitChanges();
                                this.ReloadFilters();
                                this.UpdateData();
                                this.controller.OnObjectChanged( objectToEdit );
                                // Switches to the filter that contains the duplicate so that it is
                                // visible after saving.
                                this.OpenFilterByOid( objectToEdit.Oid );
                            } );
                    }
                } );
        }

        /// <summary>
        /// Also reached by double-click, which first checks that a row is selected.
        /// </summary>
        private void EditItem()
        {
            DomainObject obj = (DomainObject)this.listBox.SelectedItem;
            this.OnProtectedObject( obj, () =>
                {
                    this.DisplayItem( obj );
                } );
        }

        /// <summary>
        /// An owned view gets an independent UnitOfWork. A borrowed one gets a nested unit of work,
        /// whose commit passes changes only into the parent, which its owner must still commit.
        /// </summary>
        private UnitOfWork GetNewUnitOfWork()
        {
            if( this.viewManager.OwnsUnitOfWork )
            {
                return new UnitOfWork();
            }

            return (UnitOfWork)this.viewManager.UnitOfWork.BeginNestedUnitOfWork();
        }

        /// <summary>
        /// Rebuilds the button panel each time it is called. Edit is always present. Duplicate and
        /// Delete also need CanCreateNewObjects. Test appears only with the IsAlviVik setting and a
        /// ProductController.
        /// </summary>
        private void InitializeActions()
        {
            if( this.buttons != null )
            {
                this.buttons.Items.Clear();

                if( this.controller.CanCreateNewObjects )
                {
                    this.buttons.Items.Add( this.CreateButton( "S_Buttons_NewItem", "Add", "Create" ) );
                }

                this.buttons.Items.Add( this.CreateButton( "S_Buttons_EditItem", "Edit", "Edit" ) );
                if( this.controller.CanCreateNewObjects && this.controller.CanDuplicateObjects )
                {
                    this.buttons.Items.Add( this.CreateButton( "S_Buttons_DuplicateItem", "Copy", "Duplicate" ) );
                }

                if( this.controller.CanCreateNewObjects && this.controller.CanDeleteObjects )
                {
                    this.buttons.Items.Add( this.CreateButton( "S_Buttons_DeleteItem", "Delete", "Delete" ) );
                }

                if( DiLandApp.Core.SystemSettings.IsAlviVik && this.controller is ProductController )
                {
                    this.buttons.Items.Add( this.CreateButton( "S_Texts_Test", "Operation", "Test" ) );
                }

                // Object actions receive the current selection, which may be null, while plain
                // actions receive only the view. Both reload filters and data afterwards.
                foreach( var action in this.controller.GetObjectActions() )
                {
                    var button = this.CreateButton( action.Name, "Operation" );
                    button.Click += ( sender, e ) =>
                        {
                            action.Value( this, this.listBox.SelectedItem );
                            this.ReloadFilters();
                            this.UpdateData();
                        };

                    this.buttons.Items.Add( button );
                }

                foreach( var action in this.controller.GetActions() )
                {
                    var button = this.CreateButton( action.Name, "Operation" );
                    button.Click += ( sender, e ) =>
                        {
                            action.Value( this );
                            this.ReloadFilters();
                            this.UpdateData();
                        };

                    this.buttons.Items.Add( button );
                }
            }
        }

        /// <summary>
        /// Asks for the master password when one is set and the comma-separated ProtectedTypes
        /// contains the object's simple class name, compared case-insensitively. Entries are not
        /// trimmed. For example, "Product,Printer" protects a Product object, while "Product,
        /// Printer" does not protect a Printer object.
        /// </summary>
        private void OnProtectedObject( DomainObject obj, Action action )
        {
            bool protect = false;

            string protectionPass = DiLandApp.Core.SystemSettings.MasterPassword;
            if( StringUtils.HasContent( protectionPass ) && StringUtils.HasContent( DiLandApp.Core.SystemSettings.ProtectedTypes ) )
            {
                foreach( var item in DiLandApp.Core.SystemSettings.ProtectedTypes.Split( ',' ) )
                {
                    if( string.Equals( obj.GetType().Name, item, StringComparison.OrdinalIgnoreCase ) )
                    {
                        protect = true;
                    }
                }
            }

            if( protect )
            {
                ViewUtils.ExecuteProtectedAction( this, protectionPass, action );
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Does nothing without a filter list. Otherwise it reloads the items in a short-lived
        /// Session, tries each filter in list order and selects the first whose result holds an
        /// object with this Oid. That selection triggers UpdateData, and if no filter matches the
        /// selection is unchanged.
        /// </summary>
        private void OpenFilterByOid( int oid )
        {
            if( this.filterListBox == null )
            {
                return;
            }

            using( var session = new Session() )
            {
                var itemsList = this.controller.GetItems( session );
                foreach( var item in this.filterListBox.Items )
                {
                    var filter = ( ( NameValue<string, Func<IList, IList>> )item ).Value;
                    object[] list = new ArrayList( filter( itemsList ) ).ToArray();

                    var arr = list.OfType<DomainObject>();
                    if( arr.Any( x => x.Oid.Equals( oid ) ) )
                    {
                        this.filterListBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Filter entries show Name and use Value, a function from the full list to the filtered
        /// list. A null or empty set hides the filter list.
        /// </summary>
        private void ReloadFilters()
        {
            if( this.filterListBox != null )
            {
                this.filterListBox.DisplayMemberPath = "Name";
                this.filterListBox.SelectedValuePath = "Value";
                var filtersList = this.controller.GetFilterItems();
                if( filtersList != null && filtersList.Count > 0 )
                {
                    this.filterListBox.Items.Clear();
                    foreach( var item in filtersList )
                    {
                        this.filterListBox.Items.Add( item );
                    }

                    // Clear removed the selection, so selecting index 0 always raises
                    // SelectionChanged, which sets the filter and calls UpdateData.
                    this.filterListBox.SelectedIndex = 0;
                    this.filterListBox.Visibility = Visibility.Visible;
                    // Grows the surrounding dialog so that the filter list has room.
                    DialogControl.ExpandToMax( this );
                }
                else
                {
                    this.filterListBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Applies only to a Product whose default output channel is available. It queues a test
        /// order built from the sample passport photo file and wakes the order processor.
        /// </summary>
        private void TestItem()
        {
            var product = this.listBox.SelectedItem as Product;
            if( product != null )
            {
                if( !product.DefaultOutputProfileChannel.IsAvailable() )
                {
                    ViewUtils.ShowMessage( this, "S_Views_Orders_ChannelsNotAvailable" );
                    return;
                }

                FileInfoEx file = DiLandApp.Core.FileSystemEntries.SamplePassportPhotoImageFile;
                PassportPhotoDocument documentToUse = null;

                // Deferred so that the passport-photo dialog can set documentToUse first. The
                // job's order-line callback copies the document's Props only when one was chosen.
                Action perform = delegate
                {
                    ExecuteJobWindow.ExecuteJob( this, new GenerateProductTestOrderJob( product.Oid, file, delegate( OrderLine orderLine )
                        {
                            if( documentToUse != null )
                            {
                                orderLine.InternationalPassportPhotosParams = documentToUse.Props.ToString();
                            }
                        } ) );

                    DiLandApp.Core.OrderProcessor.WakeUp();
                };

                if( product is InternationalPassportPhotoProduct )
                {
                    var dialogView = new SelectPassportPhotoDocumentProcessView( string.Empty, string.Empty );
                    ViewUtils.OpenDialog( this, string.Empty, dialogView, () =>
                        {
                            documentToUse = dialogView.DocumentComboBox.SelectedItem as PassportPhotoDocument;
                            perform();
                        } );
                }
                else
                {
                    perform();
                }
            }
        }

        private void WhenFilterListBoxSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // SelectedValue is the entry's Value because of SelectedValuePath; null means no
            // filtering.
            this.filter = (Func<IList, IList>)this.filterListBox.SelectedValue;
            this.UpdateData();
        }

        private void WhenListBoxMouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            if( this.CanEditOrDeleteItems() )
            {
                this.EditItem();
            }
        }

        /// <summary>
        /// Runs after the template is applied, so the button and filter parts can be found.
        /// </summary>
        private void WhenLoaded( object sender, RoutedEventArgs e )
        {
            this.InitializeActions();
            this.ReloadFilters();
        }

        /// <summary>
        /// Filters are rebuilt before the reload so that UpdateData uses the current filter.
        /// </summary>
        private void WhenRefreshRequested( object sender, EventArgs e )
        {
            this.ReloadFilters();
            this.UpdateData();
        }

        #endregion

        private readonly DomainObjectController controller;
        private readonly UnitOfWorkViewManager viewManager;

        private ItemsControl buttons;

        /// <summary>
        /// Set only from the filter list's selection; null shows every item.
        /// </summary>
        private Func<IList, IList> filter;
        private ListBox filterListBox;

        private ListBox listBox;
    }
}
