/*
 * Lists the graphics under one presentation category's card-graphics subcategory and lets the user
 * import .psd files or a whole folder, or delete selected entries. Commands are wired by name
 * through a CommandRegistry. Each action commits the current unit of work and then calls
 * UpdateData, which opens a fresh unit of work, reloads the category by its stored key and rebinds
 * the list. Imports run an import job and then a frame-preparation job, both through the job
 * window.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class EditIDPhotoCardGraphicsProcessView
    {
        /// <summary>
        /// The key is kept, not the object, so that each UpdateData can reload the category into
        /// its new unit of work.
        /// </summary>
        readonly object categoryKey;
        private PresentationCategory category;

        readonly CommandRegistry registry;


        /// <summary>
        /// Only builds the UI: with this constructor no commands are registered and no data is
        /// loaded.
        /// </summary>
        public EditIDPhotoCardGraphicsProcessView()
        {
            InitializeComponent();
        }

        public EditIDPhotoCardGraphicsProcessView(object categoryKey)
            : this()
        {
            this.categoryKey = categoryKey;

            this.registry = new CommandRegistry(this);
            this.registry.Register("ImportFromFiles", ImportFromFiles);
            this.registry.Register("ImportFromFolder", ImportFromFolder);
            this.registry.Register("Delete", Delete);
            this.UpdateData();
        }

        /// <summary>
        /// Replaced on every UpdateData. The listed items belong to this instance, so deletes and
        /// imports commit it before the refresh.
        /// </summary>
        private UnitOfWork unitOfWork;

        private void Delete()
        {
            if (this.lb.SelectedItems.Count > 0)
            {
                // Deletion runs only if the user confirms. The selection is read when the callback
                // runs.
                ViewUtils.ShowConfirmation(this, "S_Config_DeleteSelectedItems", () =>
                {
                    foreach (DomainObject job in this.lb.SelectedItems)
                    {
                        job.Delete();
                    }
                    this.unitOfWork.CommitChanges();
                    this.UpdateData();
                });
            }
        }

        private void ImportFromFiles()
        {
            var files = DialogUtils.SelectFilesToOpen("ImportIDPhotoCardGraphics", "(*.psd)|*.psd");
            if (files != null && files.Count > 0)
            {
                var imageCategory = this.category.GetOrCreateIDPhotoCardGraphicsCategory();
                ExecuteJobWindow.ExecuteJobEx(this, new ImportIDPhotoCardGraphicsJob(files.Select(x => new FileInfoEx(x)).ToList(), imageCategory), true);
                // The imported graphics are committed before the frame job starts, and the list is
                // refreshed last.
                this.unitOfWork.CommitChanges();

                ExecuteJobWindow.ExecuteJobEx(this, new PrepareProductFramesJob(), true);
                this.UpdateData();
            }
        }

        private void ImportFromFolder()
        {
            var dir = DialogUtils.SelectDirectory("ImportIDPhotoCardGraphics");
            if (dir != null)
            {
                var imageCategory = this.category.GetOrCreateIDPhotoCardGraphicsCategory();
                ExecuteJobWindow.ExecuteJobEx(this, new ImportIDPhotoCardGraphicsJob(dir.FullName, imageCategory), true);
                this.unitOfWork.CommitChanges();

                ExecuteJobWindow.ExecuteJobEx(this, new PrepareProductFramesJob(), true);
                this.UpdateData();
            }
        }

        private void UpdateData()
        {
            this.unitOfWork = new UnitOfWork();
            this.category = this.unitOfWork.GetObjectByKey<PresentationCategory>(this.categoryKey);

            var imageCategory = this.category.GetOrCreateIDPhotoCardGraphicsCategory();
            this.lb.ItemsSource = imageCategory.GetAllChildrenByType<IDPhotoCardGraphic>(false);
        }
    }
}
