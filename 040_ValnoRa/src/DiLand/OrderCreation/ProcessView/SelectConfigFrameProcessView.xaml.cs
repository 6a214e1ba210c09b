/*
 * Lists product frames in a list box so one can be picked, and lets frames be imported from files
 * or a folder, or deleted. The full constructor stores the unit of work, default selection,
 * optional category key and optional filter, registers the four commands by name, then calls
 * UpdateData to fill the list. Loading, deleting and importing all work through the shared
 * unitOfWork, and each one ends by calling UpdateData again. UpdateData is also what sets the
 * category field that the import commands use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for SelectConfigFrameProcessView.xaml
    /// </summary>
    public partial class SelectConfigFrameProcessView : UserControl, IConfirmable
    {
        private readonly object categoryKey;
        private readonly CommandRegistry registry;
        /// <summary>
        /// Optional filter on the listed frames. The import commands set it to null, so every later
        /// refresh shows all frames.
        /// </summary>
        private Func<StandardProductFrame, bool> acceptFrame;
        /// <summary>
        /// Set only in UpdateData, and only when a categoryKey was given. Otherwise it stays null
        /// and imports fall back to the uncategorized frames category.
        /// </summary>
        private PresentationCategory category;
        private StandardProductFrame defaultValue;
        private DevExpress.Xpo.UnitOfWork unitOfWork;

        public SelectConfigFrameProcessView(DevExpress.Xpo.UnitOfWork unitOfWork, StandardProductFrame defaultValue, object categoryKey = null, Func<StandardProductFrame, bool> acceptFrame = null)
            : this()
        {
            this.unitOfWork = unitOfWork;
            this.defaultValue = defaultValue;
            this.categoryKey = categoryKey;
            this.acceptFrame = acceptFrame;
            this.registry = new CommandRegistry(this);

            this.registry.Register("ImportFromFiles", this.ImportFromFiles);
            this.registry.Register("ImportFromFolder", this.ImportFromFolder);
            this.registry.Register("Delete", this.Delete);
            this.registry.Register("SelectNone", this.SelectNone);
            this.UpdateData();
        }

        public SelectConfigFrameProcessView()
        {
            this.InitializeComponent();
        }

        public StandardProductFrame SelectedItem
        {
            get
            {
                // Returns null when nothing is selected or when the selected item is not a
                // StandardProductFrame.
                return this.lb.SelectedItem as StandardProductFrame;
            }
        }

        public bool Confirm()
        {
            return true;
        }


        private void Delete()
        {
            // With nothing selected, no confirmation is shown and nothing happens.
            if (this.lb.SelectedItems.Count < 1)
                return;

            this.ShowConfirmation(
                "S_Config_DeleteSelectedItems",
                () =>
                    {
                        foreach (DomainObject item in this.lb.SelectedItems)
                        {
                            var typedItem = item as StandardProductFrame;
                            if (typedItem != null)
                            {
                                // The same Oid fills both placeholders, so the query matches
                                // records that use the frame as either their horizontal or their
                                // vertical default.
                                var criteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("DefaultHorizontalFrame = ? OR DefaultVerticalFrame = ?",typedItem.Oid, typedItem.Oid);
                                var products = new DevExpress.Xpo.XPCollection<Product>(this.unitOfWork, criteria);
                                var channels = new DevExpress.Xpo.XPCollection<OutputProfileChannel>(this.unitOfWork, criteria);
                                // Clears each default that points to the frame before it is
                                // deleted. For example, a product with only DefaultVerticalFrame
                                // set to this frame gets just that property set to null.
                                foreach (var product in products)
                                {
                                    if (product.DefaultHorizontalFrame==typedItem)
                                        product.DefaultHorizontalFrame = null;
                                    if (product.DefaultVerticalFrame == typedItem)
                                        product.DefaultVerticalFrame = null;
                                }
                                foreach (var channel in channels)
                                {
                                    if (channel.DefaultHorizontalFrame == typedItem)
                                        channel.DefaultHorizontalFrame = null;
                                    if (channel.DefaultVerticalFrame == typedItem)
                                        channel.DefaultVerticalFrame = null;
                                }
                            }
                            // Selected items that are not StandardProductFrame are deleted without
                            // any reference clearing.
                            item.Delete();
                        }
                        // One commit covers the cleared references and all deletions, and the
                        // refresh then rebuilds the list from the committed state.
                        this.unitOfWork.CommitChanges();
                        this.UpdateData();
                    }
                );
        }

        private void ImportFromFiles()
        {
            var acat = this.category;
            var aucat = this.unitOfWork;
            // With no category, frames go into the uncategorized frames category, which is fetched
            // through a new unit of work, and that new unit is the one committed below.
            if (acat==null)
            {
                aucat = new DevExpress.Xpo.UnitOfWork();
                acat = Settings.GetSettings(aucat).UncategorizedFrameFramesPresentationCategory;
            }
            var res = DialogUtils.SelectFilesToOpen("ImportFrames", "Borders|*.png");
            if (res != null && res.Count > 0)
            {
                // The import job runs first, the unit of work is then committed, and only after
                // that does PrepareProductFramesJob run, before the list is refreshed.
                ExecuteJobWindow.ExecuteJobEx(this, 
                    new ImportProductFramesExJob(
                        res.Select(x => new FileInfoEx(x)).ToList(), acat));
                aucat.CommitChanges();
                ExecuteJobWindow.ExecuteJobEx(this, 
                   new PrepareProductFramesJob());
                this.acceptFrame = null;
                this.UpdateData();
            }
        }

        private void ImportFromFolder()
        {
            var acat = this.category;
            var aucat = this.unitOfWork;
            // Same category and unit-of-work fallback as ImportFromFiles.
            if (acat == null)
            {
                aucat = new DevExpress.Xpo.UnitOfWork();
                acat = Settings.GetSettings(aucat).UncategorizedFrameFramesPresentationCategory;
            }
            var res = DialogUtils.SelectDirectory("ImportFrames");
            // If no directory is chosen, nothing is imported and the list is left as it is.
            if (res != null)
            {
                ExecuteJobWindow.ExecuteJobEx(this, 
                    new ImportProductFramesExJob(
                        res.FullName, acat, false));
                aucat.CommitChanges();
                ExecuteJobWindow.ExecuteJobEx(this, 
                   new PrepareProductFramesJob());
                this.acceptFrame = null;
                this.UpdateData();
            }
        }

        private void SelectNone()
        {
            this.lb.SelectedItem = null;
        }

        /// <summary>
        /// Rebuilds the list box contents from the database, applies acceptFrame if one is set, and
        /// then reselects defaultValue.
        /// </summary>
        private void UpdateData()
        {
            var list = new List<StandardProductFrame>();
            // Without a category key, the list joins frames from three settings categories. Each
            // category is sorted by name on its own, so the result is grouped by category in this
            // fixed order rather than sorted as a whole.
            if (this.categoryKey == null)
            {
                var s = Settings.GetSettings(this.unitOfWork);
                var cats = new List<PresentationCategory>();
                cats.Add(s.DefaultProductFramePresentationCategory);
                cats.Add(s.PrintWithFrameFramesPresentationCategory);
                cats.Add(s.UncategorizedFrameFramesPresentationCategory);
                foreach (var cat in cats)
                {
                    list.AddRange(cat.GetAllChildrenByType<StandardProductFrame>(true).OrderBy(x => x.Name).ToList());    
                }
            }
            else
            {

                // The category is reloaded by key through the current unit of work on every
                // refresh, which also sets the field the import commands read.
                this.category = this.unitOfWork.GetObjectByKey<PresentationCategory>(this.categoryKey);
                list = this.category.GetAllChildrenByType<StandardProductFrame>(false).OrderBy(x => x.Name).ToList();
            }

            if (this.acceptFrame != null)
            {
                this.lb.ItemsSource = list.Where((x) => this.acceptFrame(x)).ToList();
            }
            else
            {
                this.lb.ItemsSource = list;
            }
            // Reselecting the default runs after every refresh, including those after a delete or
            // an import.
            this.lb.SelectedItem = this.defaultValue;
        }
    }
}
