/*
 * A WPF user control for managing frame images stored under a root presentation category and its
 * subcategories. Named commands registered in a CommandRegistry drive importing, deleting and
 * moving frames and creating, editing and deleting subcategories. Each handler changes domain
 * objects in the current XPO UnitOfWork, usually renumbers positions, commits, then calls
 * UpdateData. UpdateData replaces the unit of work, reloads the root from its key and rebuilds the
 * category list. Selecting a category then fills the frame list with that category's frames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Commanding;
using System.Windows.Controls;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class EditFramesProcessView : UserControl
    {
        /// <summary>
        /// Key of the root category, used by UpdateData to reload it into each new unit of work.
        /// </summary>
        readonly object categoryKey;
        readonly CommandRegistry registry;
        /// <summary>
        /// Root category in the current unit of work; UpdateData gives it Position 0, which
        /// DeleteCategory and EditCategory check to leave it alone.
        /// </summary>
        PresentationCategory category;
        
        PresentationController controller;

        /// <summary>
        /// Replaced on every UpdateData, so handlers commit their changes before calling it.
        /// </summary>
        UnitOfWork unitOfWork;

        /// <summary>
        /// Chains to the parameterless constructor first so the XAML controls exist before
        /// SelectAll, UnselectAll and UpdateData use them.
        /// </summary>
        public EditFramesProcessView(PresentationController controller, object categoryKey)
            : this()
        {
            this.categoryKey = categoryKey;
            this.controller = controller;

            registry = new CommandRegistry(this);
            registry.Register("ImportFromFiles", ImportFromFiles);
            registry.Register("ImportFromFolder", ImportFromFolder);
            registry.Register("Delete", Delete);

            registry.Register("MoveFrames", MoveFrames);

            registry.Register("NewCategory", NewCategory);
            registry.Register("EditCategory", EditCategory);
            registry.Register("DeleteCategory", DeleteCategory);

            registry.Register("SelectAll", lb.SelectAll);
            registry.Register("UnselectAll", lb.UnselectAll);

            UpdateData();
        }

        public EditFramesProcessView()
        {
            InitializeComponent();
        }

        void Delete()
        {
            // With no frames selected, nothing happens and no confirmation is shown.
            if (lb.SelectedItems.Count > 0)
            {
                ViewUtils.ShowConfirmation(this, "S_Config_DeleteSelectedItems", () =>
                {
                    foreach (object item in lb.SelectedItems)
                        ((DomainObject)item).Delete();
                    unitOfWork.CommitChanges();
                    UpdateData();
                });
            }
        }

        void DeleteCategory()
        {
            if (subcategoriesListBox.SelectedItem != null)
            {                
                var item = (PresentationCategory)subcategoriesListBox.SelectedItem;
                // Position 0 marks the root as set by UpdateData, so the root can never be
                // deleted.
                if (item.Position == 0)
                    return;

                ViewUtils.ShowConfirmation(this, "S_Config_DeleteSelectedItems", () =>
                {
                    item.Delete();
                    unitOfWork.CommitChanges();

                    // Clearing the selection makes UpdateData select the first entry, the root,
                    // instead of looking up the deleted category.
                    subcategoriesListBox.SelectedIndex = -1;
                    UpdateData();
                });
            }
        }

        void EditCategory()
        {
            if (subcategoriesListBox.SelectedItems.Count > 0)
            {
                var item = (PresentationCategory)subcategoriesListBox.SelectedItem;
                if (item.Position == 0)
                    return;

                // Runs after the edit is confirmed; renumbering is repeated because a renamed
                // category can change the alphabetical order.
                controller.ShowObject(this, item, () =>
                {
                    ReorderRootFramesAndSubcategories();
                    unitOfWork.CommitChanges();
                    UpdateData();

                });
                return;
            }
        }

        void ImportFromFiles()
        {
            // Only PNG files can be chosen.
            var selectedFiles = DialogUtils.SelectFilesToOpen("ImportFrames", "Borders|*.png");
            if (selectedFiles != null && selectedFiles.Count > 0)
            {
                // Frames go into the category selected in the subcategory list.
                ExecuteJobWindow.ExecuteJobEx(this, new ImportProductFramesExJob(
                    selectedFiles.Select(x => new FileInfoEx(x)).ToList(), 
                    (PresentationCategory)subcategoriesListBox.SelectedItem));

                ReorderRootFramesAndSubcategories();
                unitOfWork.CommitChanges();

                // The preparation job runs only after the imported frames have been committed.
                ExecuteJobWindow.ExecuteJobEx(this, new PrepareProductFramesJob());
                UpdateData();
            }
        }

        void ImportFromFolder()
        {
            var dir = DialogUtils.SelectDirectory("ImportFrames");
            if (dir != null)
            {
                ExecuteJobWindow.ExecuteJobEx(this, new ImportProductFramesExJob(dir.FullName, (PresentationCategory)subcategoriesListBox.SelectedItem));

                ReorderRootFramesAndSubcategories();
                unitOfWork.CommitChanges();

                ExecuteJobWindow.ExecuteJobEx(this, new PrepareProductFramesJob());
                UpdateData();
            }
        }

        void MoveFrames()
        {
            var title = LocManager.GetString("S_Views_EditFramesProcessView_MoveFrames_SelectDestinationCategory");
            // The chooser offers every entry of the subcategory list, the root included.
            var content = new ChooserProcessView(subcategoriesListBox.Items, "Name");

            ViewUtils.OpenDialog(this, title, content, () =>
            {
                var category = (PresentationCategory)content.SelectedItem;
                // Every selected frame is moved to the chosen category before positions are
                // renumbered once.
                foreach (StandardProductFrame selectedFrame in lb.SelectedItems)
                {
                    selectedFrame.Parent = category;
                }
                ReorderRootFramesAndSubcategories();
                unitOfWork.CommitChanges();
                UpdateData();
            });
        }

        void NewCategory()
        {
            // The new category is created in the root's session, so the later commit of unitOfWork
            // saves it.
            var newSubCategory = controller.CreateCategory(category.Session);
            controller.ShowObject(this, newSubCategory, () =>
            {
                category.AddChild(newSubCategory);
                ReorderRootFramesAndSubcategories();
                unitOfWork.CommitChanges();
                UpdateData();
            });
        }

        /// <summary>
        /// Subcategories returned for the root get positions 1..n sorted by name, then the root's
        /// frames continue from n+1 in their current order. Example: subcategories "B" and "A" and
        /// two frames give A=1, B=2 and frames 3 and 4.
        /// </summary>
        private void ReorderRootFramesAndSubcategories()
        {
            var listCategory = category.GetChildrenByType<PresentationCategory>().OrderBy(x => x.Name);
            int pos = 1;
            foreach (var item in listCategory)
            {
                item.Position = pos++;
            }

            var listFrame = category.GetChildrenByType<StandardProductFrame>();

            foreach (var item in listFrame)
            {
                item.Position = pos++;
            }
        }

        void SubcategoriesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Shows the frames belonging to the selected category; with nothing selected the frame
            // list is emptied.
            if (subcategoriesListBox.SelectedItem != null)
                lb.ItemsSource = ((PresentationCategory)subcategoriesListBox.SelectedItem).GetChildrenByType<StandardProductFrame>(); 
            else
                lb.ItemsSource = null;

        }

        void UpdateData()
        {
            // A new unit of work on each call, so objects shown earlier belong to the previous
            // one.
            unitOfWork = new UnitOfWork();

            category = unitOfWork.GetObjectByKey<PresentationCategory>(categoryKey);
            // Position 0 and the localized name mark the root as the first entry of the category
            // list.
            category.Position = 0;
            category.Name = LocManager.GetString("S_Views_EditFramesProcessView_RootCategory");

            var selectedItem = subcategoriesListBox.SelectedItem;

            var cols = new List<PresentationItem>();
            cols.Add(category);
            // All subcategories returned for the root follow it, ordered by their Position.
            var list = category.GetAllChildrenByType<PresentationCategory>().OrderBy(x => x.Position);

            cols.AddRange(list);

            subcategoriesListBox.ItemsSource = cols;

            if (selectedItem != null)
            {
                // The old selection is matched by Oid among the root's children in the new unit of
                // work; if no match is found, the root is selected.
                int selectedItemId = ((DomainObject)selectedItem).Oid;
                subcategoriesListBox.SelectedItem = category.Children.FirstOrDefault(x => x.Oid == selectedItemId) ?? category;
            }
            else
            {//aggiunto per selezionare la prima pagina di default
                // With nothing selected before the rebuild, the first entry, the root, is selected
                // by default.
                if (subcategoriesListBox.SelectedItem == null && subcategoriesListBox.Items.Count > 0)
                    subcategoriesListBox.SelectedIndex = 0;
            }
        }
    }
}
