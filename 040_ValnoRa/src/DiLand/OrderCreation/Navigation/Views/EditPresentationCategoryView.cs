/*
 * Edits a tree of presentation categories and items for the supplied PresentationController, with
 * changes kept in the UnitOfWork provided by a UnitOfWorkViewManager. UpdateData reloads both the
 * main tree and an optional list of draggable items. It runs on the controller's
 * UpdateDataRequired event and is also handed to the view manager. Toolbar buttons are built on
 * load and raise ApplicationCommands.New with a command name that matches a name registered in
 * RegisterCommands. New and edited objects go through controller.ShowObject dialogs, usually
 * inside a nested unit of work that is committed only in the dialog's completion callback. Direct
 * edits to the tree are committed only when the view owns its unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using DevExpress.Xpo;


namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class EditPresentationCategoryView : OrderViewBase, IDataUpdatable
    {
        /// <summary>
        /// Supplies the default category, the draggable items, the creatable types, the extra
        /// actions and the edit dialogs.
        /// </summary>
        private readonly PresentationController controller;
        /// <summary>
        /// Provides the UnitOfWork used throughout. OwnsUnitOfWork decides whether this view
        /// commits changes itself or leaves a borrowed unit of work uncommitted.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;
        /// <summary>
        /// Template parts stay null until OnApplyTemplate runs.
        /// </summary>
        private System.Windows.Controls.ItemsControl buttons;
        private System.Windows.FrameworkElement draggableItemsContainer;
        /// <summary>
        /// Not a template part: it is rebuilt by the controller on each UpdateData call and then
        /// placed inside draggableItemsTreeViewContainer.
        /// </summary>
        private TreeView draggableItemsTreeView;
        private Decorator draggableItemsTreeViewContainer;
        private PresentationTreeView treeView;

        static EditPresentationCategoryView()
        {
            // Points the default style key at this type, so the theme's style for it supplies the
            // template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditPresentationCategoryView), new FrameworkPropertyMetadata(typeof(EditPresentationCategoryView)));
        }



        public EditPresentationCategoryView(PresentationController controller, UnitOfWork existingUnitOfWork = null)
            : base(null)
        {
            this.controller = controller;
            this.controller.UpdateDataRequired += WhenUpdateDataRequired;
            // UpdateData is given to the manager as its refresh callback.
            this.viewManager = new UnitOfWorkViewManager(this, existingUnitOfWork, UpdateData);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // PART_TreeView is cast directly, so a template without it throws here; the other
            // parts are read with 'as' and may be null.
            treeView = (PresentationTreeView)GetTemplateChild("PART_TreeView");
            // Reordering, cutting and pasting in the tree raise PresentationChanged, which commits
            // the change.
            treeView.PresentationChanged += WhenTreeViewPresentationChanged;
            draggableItemsContainer = GetTemplateChild("PART_DraggableItemsContainer") as FrameworkElement;
            draggableItemsTreeViewContainer = GetTemplateChild("PART_DraggableItemsTreeViewContainer") as Decorator;
            buttons = GetTemplateChild("PART_Buttons") as ItemsControl;
        }

        private void WhenTreeViewPresentationChanged(object sender, EventArgs e)
        {
            if (viewManager.OwnsUnitOfWork)
            {
                viewManager.UnitOfWork.CommitChanges();
            }
        }

        private void WhenUpdateDataRequired(object sender, EventArgs e)
        {
            this.UpdateData();
        }

        public void UpdateData()
        {
            // Si se maneja su propio uow, hay que refrescar el identity map, dado que eventualmente puede haber tenido modificaciones desde afuera que nos ha enterado...
            if (viewManager.OwnsUnitOfWork)
            {
                viewManager.UnitOfWork.DropIdentityMap();
            }
            
            // Before the template is applied treeView is still null, so an early call only
            // rebuilds the draggable list.
            if (treeView != null)
            {
                treeView.LoadPresentationCategory(controller.GetDefaultCategory(viewManager.UnitOfWork));
            }

            // When the controller returns null, the container's previous child and visibility are
            // left as they were. AddFromDraggableItems then does nothing because the field is
            // null.
            draggableItemsTreeView = controller.GetDraggableItemsControl(viewManager.UnitOfWork);
            if (draggableItemsTreeView != null)
            {
                draggableItemsTreeViewContainer.Child = draggableItemsTreeView;
                draggableItemsContainer.Visibility = Visibility.Visible;
            }
        }


        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Buttons are built here rather than in OnApplyTemplate; this needs the PART_Buttons
            // part and the controller's action list.
            this.InitializeActions();
        }


        /// <summary>
        /// These names are the command parameters given to the buttons in InitializeActions.
        /// RenameItem has no button and is reached through F2.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("AddCategory", AddCategory);
            r.Register("AddItem", AddItem);
            r.Register("RenameItem", RenameItem, new KeyGesture(Key.F2));
            r.Register("AddFromDraggableItems", AddFromDraggableItems);
            r.Register("Edit", EditItem);
            r.Register("Delete", DeleteItem);
            // Moves, cuts and pastes act on the tree directly and are committed through
            // WhenTreeViewPresentationChanged.
            r.Register("MoveUp", () => treeView.MoveUp());
            r.Register("MoveDown", () => treeView.MoveDown());
            r.Register("BeginNewPage", BeginNewPage);
            r.Register("CutItem", () => treeView.CutItem());
            r.Register("PasteItem", PasteItem);
        }

        private void AddCategory()
        {
            // The nested unit of work keeps dialog edits apart from the view's unit of work. If
            // the completion callback never runs, the new category is never committed into it.
            var uow = viewManager.UnitOfWork.BeginNestedUnitOfWork();

            var newItem = controller.CreateCategory(uow);
            controller.ShowObject(this, newItem, () =>
            {
                uow.CommitChanges();
                // newItem belongs to the nested session, so after the commit the same object is
                // looked up in the parent by GlobalUniqueId. The tree receives the parent-session
                // instance; if the lookup returns null, nothing is added.
                var itemToAdd = controller.GetObject(viewManager.UnitOfWork, newItem.GlobalUniqueId);
                if (itemToAdd != null)
                {
                    treeView.AddPresentationItem(itemToAdd);
                }
            });
        }

        private void AddFromDraggableItems()
        {
            if (draggableItemsTreeView != null)
            {
                var item = draggableItemsTreeView.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    // Only items whose Tag holds a Func<Session, ITreeViewElement> factory can be
                    // added; any other selection is ignored without a message.
                    var createElementFunc = item.Tag as Func<Session, ITreeViewElement>;
                    if (createElementFunc != null)
                    {
                        treeView.AddFromCreatePresentationItemFunc(createElementFunc);
                    }
                }
            }
        }

        /// <summary>
        /// Zero creatable types uses controller.CreateItem. Exactly one uses that factory without
        /// asking. With two or more, for example three, a chooser dialog lists them and the picked
        /// factory runs in the callback.
        /// </summary>
        private void AddItem()
        {
            var uow = viewManager.UnitOfWork.BeginNestedUnitOfWork();
            var createables = controller.GetCreableTypes();

            if (createables.Count == 0)
            {
                AddItemFromObject(uow, controller.CreateItem(uow));
            }
            else if (createables.Count == 1)
            {
                AddItemFromFunc(uow, createables.First().Value);
            }
            else
            {
                // Sorted by localized name, so the chooser shows the same text it is ordered by.
                var cs = createables
                    .OrderBy(x => LocManager.GetString(x.Name))
                    .ToList();

                var colItems = new List<NameValue<string, object>>();
                foreach (var creableType in cs)
                {
                    var name = ViewState.LocManager.GetString(creableType.Name);
                    colItems.Add(new NameValue<string, object>(name, creableType.Value));
                }
                var content = new ChooserProcessView(colItems, "Name", null, false);

                ViewUtils.OpenDialog(this, "S_SelectItemToCreate", content, () =>
                {
                    // The chooser's values are the creatable types' factories, so the cast back to
                    // Func<Session, DomainObject> matches what AddItemFromFunc takes.
                    var x = (Func<Session, DomainObject>)((NameValue<string, object>)content.SelectedItem).Value;
                    this.AddItemFromFunc(uow, x);
                });
            }
        }

        private void AddItemFromFunc(UnitOfWork uow, Func<Session, DomainObject> func)
        {
            // A factory may build a DomainObject that is not a PresentationItem; then nothing is
            // shown and the nested unit of work is never committed.
            var newItem = func(uow) as PresentationItem;
            if (newItem != null)
            {
                this.AddItemFromObject(uow, newItem);
            }
        }

        /// <summary>
        /// Same flow as AddCategory: a dialog on the nested object, a commit into the parent, then
        /// a lookup by GlobalUniqueId before adding to the tree.
        /// </summary>
        private void AddItemFromObject(UnitOfWork uow, PresentationItem newItem)
        {
            if (newItem != null)
            {
                controller.ShowObject(this, newItem, () =>
                {
                    uow.CommitChanges();
                    var itemToAdd = controller.GetObject(viewManager.UnitOfWork, newItem.GlobalUniqueId);
                    if (itemToAdd != null)
                    {
                        treeView.AddPresentationItem(itemToAdd);
                    }
                });
            }
        }

        private void BeginNewPage()
        {
            var item = treeView.GetSelectedItem() as PresentationItem;
            if (item != null)
            {
                // Toggles the page-break flag on the object in the view's unit of work, so a
                // borrowed unit of work keeps the change uncommitted.
                item.BeginNewPage = !item.BeginNewPage;
                if (viewManager.OwnsUnitOfWork)
                {
                    viewManager.UnitOfWork.CommitChanges();
                }
            }
        }

        /// <summary>
        /// The label is localized and then lowercased, and the icon comes from the "Metro" image
        /// set. With a commandParameter, the button raises ApplicationCommands.New carrying that
        /// name; without one, the caller must wire Click itself.
        /// </summary>
        private Button CreateButton(string text, string iconName, string commandParameter = null)
        {
            var block = new IconAndText
            {
                Text = LocManager.GetString(text).ToLower(),
                Icon = GetImageHelper.GetImage("Metro", iconName + ".png"),
            };
            var button = new Button
            {
                Content = block,
                Style = (Style)this.FindResource("MetroViewButtonStyle2")
            };

            if (!string.IsNullOrEmpty(commandParameter))
            {
                button.Command = ApplicationCommands.New;
                button.CommandParameter = commandParameter;
            }
            return button;
        }

        private void DeleteItem()
        {
            var item = treeView.GetSelectedItem();
            if (item != null)
            {
                // Confirmation is asked only for deletable items; otherwise a message explains and
                // the tree is not touched.
                if (item.CanDelete())
                {
                    ViewUtils.ShowConfirmation(this, "S_Config_DeleteSingleItemConfirmation", () =>
                    {
                        treeView.DeleteItem();
                    });
                }
                else
                {
                    ViewUtils.DisplayMessage(this, "S_Config_CannotDeleteSingleItem");
                }
            }
        }

        private void EditItem()
        {
            var item = (PresentationItem)treeView.GetSelectedItem();
            if (item != null)
            {
                // Para mostrar dónde guardar los cambios...
                if (viewManager.OwnsUnitOfWork)
                {
                    var uow = viewManager.UnitOfWork;
                    var addonItem = uow.GetObjectByKey<PresentationItem>(item.Oid);
                    controller.ShowObject(this, addonItem, () =>
                    {
                        uow.CommitChanges();
                    });
                }
                else
                {
                    var uow = viewManager.UnitOfWork.BeginNestedUnitOfWork();
                    var addonItem = uow.GetNestedObject<PresentationItem>(item);

                    controller.ShowObject(this, addonItem, () =>
                    {
                        uow.CommitChanges();
                    });
                }
            }
        }

        private void InitializeActions()
        {
            if (buttons != null)
            {
                // Cleared first so that loading the view again does not duplicate the buttons.
                buttons.Items.Clear();

                var enabledBeginNewPage = true;

                // The page-break button is hidden for this controller on IxvonoQuickLab systems and
                // for every controller on BramerenLab systems.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && CommonUtils.IsExactInstanceOf(controller, typeof(HomeShippingMethodPresentationController)))
                {
                    // IsExactInstanceOf matches only that exact controller type, so a subclass of
                    // HomeShippingMethodPresentationController keeps the button.
                    enabledBeginNewPage = false;
                }
                if (DiLandApp.Core.SystemSettings.IsBramerenLab)
                {
                    enabledBeginNewPage = false;
                }

                // Add category, edit, delete, move, cut and paste buttons are always added. New
                // item depends on SupportsAddItem, and the page-break button on the flags above.
                buttons.Items.Add(CreateButton("S_Buttons_AddCategory", "Folder", "AddCategory"));
                if (controller.SupportsAddItem)
                {
                    buttons.Items.Add(CreateButton("S_Buttons_NewItem", "Add", "AddItem"));
                }
                buttons.Items.Add(CreateButton("S_Buttons_EditItem", "Edit", "Edit"));
                buttons.Items.Add(CreateButton("S_Buttons_DeleteItem", "Delete", "Delete"));
                if (enabledBeginNewPage)
                {
                    buttons.Items.Add(CreateButton("S_Buttons_BeginNewPage", "Play", "BeginNewPage"));
                }
                buttons.Items.Add(CreateButton("S_Buttons_MoveUpItem", "Up", "MoveUp"));
                buttons.Items.Add(CreateButton("S_Buttons_MoveDownItem", "Down", "MoveDown"));
                buttons.Items.Add(CreateButton("S_Buttons_CutItem", "Operation", "CutItem"));
                buttons.Items.Add(CreateButton("S_Buttons_PasteItem", "Operation", "PasteItem"));
                // Controller actions get plain buttons wired through Click, because they are not
                // registered commands. Each handler calls its own action, then reloads the tree
                // with UpdateData.
                foreach (var action in controller.GetActions())
                {
                    Button button = CreateButton(action.Name, "Operation");
                    button.Click += (sender, e) => 
                    {
                        action.Value.Invoke(this);
                        this.UpdateData();
                    };
                    buttons.Items.Add(button);
                }
            }
        }

        private void PasteItem()
        {
            // When the tree reports it cannot paste, a message with an OK button is shown and its
            // result is ignored.
            if (treeView.CanPasteItem)
            {
                treeView.PasteItem();
            }
            else
            {
                ViewUtils.ShowMessage(this, "S_Views_EditPresentationCategory_CannotPasteItem", MessageBoxButton.OK, x => { });
            }
        }

        private void RenameItem()
        {
            var item = treeView.GetSelectedItem() as PresentationItem;
            if (item != null)
            {
                var content = new InputControl(item.Name);
                ViewUtils.OpenDialog(this, "S_Config_OrderableObjects_Name", "S_Views_EditPresentationCategory_RenameItem_Help", content, () =>
                {
                    // An empty entry leaves the name unchanged and the tree unfocused. A new name
                    // is set on the object in the view's unit of work and is committed only when
                    // that unit of work is owned.
                    if (!string.IsNullOrEmpty(content.TypedText))
                    {
                        item.Name = content.TypedText;
                        if (viewManager.OwnsUnitOfWork)
                        {
                            viewManager.UnitOfWork.CommitChanges();
                        }
                        treeView.Focus();
                    }
                });
            }
        }
    }
}
