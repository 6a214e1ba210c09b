/*
 * Edits the tree of a digital signage sequence. The sequence is either the one whose key was
 * passed in or the default from Settings. It is loaded into PART_TreeView when the template is
 * applied and again on UpdateData. New items are created in a nested unit of work that is
 * committed only from the editor's confirm callback. The saved object is then fetched again in the
 * view's own unit of work before it is added to the tree. Every PresentationChanged event from the
 * tree commits the view's unit of work. A command can also write a file that lists which FTP idle
 * files to hide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using System.Windows.Controls;
using System.Linq;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using DevExpress.Xpo;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library;
using ValnoRa.Base.IO;
using System.IO;
using System.Windows.Forms;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using System.Windows.Threading;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    public class EditDigitalSignageSequenceView : DataOrderViewBase {

        /// <summary>
        /// Set in OnApplyTemplate. UpdateData checks it for null, but the command handlers use it
        /// directly.
        /// </summary>
        private PresentationTreeView treeView;

		static EditDigitalSignageSequenceView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditDigitalSignageSequenceView), new FrameworkPropertyMetadata(typeof(EditDigitalSignageSequenceView)));
		}

		/// <summary>
		/// When null, GetDigitalSignageSequence falls back to the sequence set as default in
		/// Settings.
		/// </summary>
		private readonly int? defaultDigitalSignageSequenceKey;

		public EditDigitalSignageSequenceView(int? defaultDigitalSignageSequenceKey = null) {
            this.defaultDigitalSignageSequenceKey = defaultDigitalSignageSequenceKey;
		}

		/// <summary>
		/// Counts the files in the FTP idle folder, subfolders included, on every read. The element
		/// shows only when at least one file exists, which is the same test
		/// SetupFtpServerDigitalSignage applies.
		/// </summary>
		public Visibility SetupFtpServerDigitalSignageVisibility {
			get {
				if (DiLand.WindowsApp.DiLandApp.Core.FileSystemEntries.FtpServerIdleFinalDirectory.CountFiles(true, "*.*") > 0) {
					return Visibility.Visible;
				} else {
					return Visibility.Collapsed;
				}
			}
		}

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            this.treeView = (PresentationTreeView)this.GetTemplateChild("PART_TreeView");
            // Tree edits reach the database through WhenTreeViewPresentationChanged.
            this.treeView.PresentationChanged += this.WhenTreeViewPresentationChanged;

            // Loaded here because the tree only exists once the template has been applied.
            UpdateData();
        }

        protected override void RegisterCommands(CommandRegistry r) {
            base.RegisterCommands(r);
            r.Register("AddItem", this.AddItem);
            r.Register("Edit", this.EditItem);
            r.Register("Delete", this.DeleteItem);
            r.Register("Export", this.Export);
            r.Register("MoveUp", () => this.treeView.MoveUp());
            r.Register("MoveDown", () => this.treeView.MoveDown());
            r.Register("SetupFtpServerDigitalSignage", this.SetupFtpServerDigitalSignage);
		}

        protected override void UpdateData() {
            // Skips loading while the tree template part is not yet available.
            if (this.treeView != null) {
                DigitalSignageSequence digitalSignageSequence = this.GetDigitalSignageSequence(this.UnitOfWork);
                this.treeView.LoadPresentationCategory(digitalSignageSequence);
            }
        }

        private void AddItem() {
            // The nested unit of work keeps the new object out of the view's unit of work until
            // the editor confirms. The commit below then pushes it into the parent unit of work.
            NestedUnitOfWork uow = this.UnitOfWork.BeginNestedUnitOfWork();
            DigitalSignageResourceController controller = this.GetController();
            var creableTypes = controller.PubGetCreableTypes();

            // With exactly one creatable type, the object is created directly. With zero or
            // several types, the else branch shows a chooser.
            if (creableTypes.Count == 1) {
                var creationFunc = creableTypes.First().Value;
                var objectToEdit = controller.CreateObject(this, uow, creationFunc);

                if (objectToEdit != null) {
                    controller.ShowObject(this, objectToEdit, () => {
                        uow.CommitChanges();

                        // Fetched again by GlobalUniqueId from the view's unit of work, so the
                        // tree holds the object from that session rather than from the nested one.
                        var objectAfterSave = controller.GetObject(this.UnitOfWork, objectToEdit.GlobalUniqueId);

                        if (objectAfterSave != null) {
                            this.treeView.AddPresentationItem((ITreeViewElement)objectAfterSave);
                        }
                    });
                }
            } else {
                // Sorting by localized name makes the chooser list alphabetical as the user sees
                // it.
                var creableTypesOrdered = creableTypes.OrderBy(x => LocManager.GetString(x.Name)).ToList();

				var pairs = new List<NameValue<string, object>>();
                foreach (var creableType in creableTypesOrdered) {
                    string key = this.ViewState.LocManager.GetString(creableType.Name);
					pairs.Add(new NameValue<string, object>(key, creableType.Value));
                }

				var selectionCtr = new ChooserProcessView(pairs, "Name");
				string title = controller.GetObjectName();

                ViewUtils.OpenDialog(this, title, selectionCtr, () => {
					// The selected pair's value is the creation delegate stored above, so it is
					// cast back to Func<Session, DomainObject>.
					var func = (Func<Session, DomainObject>)((NameValue<string, object>)selectionCtr.SelectedItem).Value;
					var objectToEdit = controller.CreateObject(this, uow, func);

					if (objectToEdit != null) {

						controller.ShowObject(this, objectToEdit, () => {
							uow.CommitChanges();

							var objectAfterSave = controller.GetObject(this.UnitOfWork, objectToEdit.GlobalUniqueId);

							if (objectAfterSave != null) {
								this.treeView.AddPresentationItem((ITreeViewElement)objectAfterSave);
							}
						});
					}
				});
            }
        }

        private void DeleteItem() {
            var itemToDelete = this.treeView.GetSelectedItem();

            if (itemToDelete != null) {
                // Asks for confirmation first. The tree itself then removes its currently selected
                // item.
                ViewUtils.ShowConfirmation(this, "S_Config_DeleteSingleItemConfirmation", () => {
                    this.treeView.DeleteItem();
                });
            }
        }

        private void EditItem() {
            // The selected item must be a DigitalSignageResource or null. A selected item of any
            // other type makes this cast throw.
            DigitalSignageResource item = (DigitalSignageResource)this.treeView.GetSelectedItem();

            if (item != null) {
                // Edits in a new unit of work of its own. After the commit, item.Reload refreshes
                // the instance the tree already holds.
                UnitOfWork uow = new UnitOfWork();
                var controller = this.GetController();
                var domainObject = controller.GetObject(uow, item.GlobalUniqueId);
                controller.ShowObject(this, domainObject, () => {
                    uow.CommitChanges();
                    item.Reload();
                });
            }
        }

		private void Export() {
			// The suggested file name carries today's date in yyyy_MM_dd form.
			string fileName = "DiLand_DigitalSignage_" + DateTime.Today.ToString("yyyy_MM_dd") + ".zip";
			FileInfoEx fileToSave = ValnoRa.Base.Utils.DialogUtils.SelectFileToSave(
				"ExportDataDirectory",
				fileName,
				null,
				".zip"
			);

			// Nothing runs when no file is returned.
			if (fileToSave != null) {
                // Runs the export job with ExportDigitalSignageOnly set.
                WindowsApp.Windows.ExecuteJobWindow.ExecuteJob(this, new ExportDataJob(fileToSave) {
                    ExportDigitalSignageOnly = true,
                }, false);
			}
		}

        /// <summary>
        /// New items go under the selected item if it is a DigitalSignageMultiResourcePresenter.
        /// Otherwise they go under the sequence itself, which can be assigned to that type.
        /// </summary>
        private DigitalSignageResourceController GetController() {
            var digitalSignageSequence = this.GetDigitalSignageSequence(this.UnitOfWork);
            DigitalSignageMultiResourcePresenter parent = digitalSignageSequence;
            var selectedDigitalSignageGroup = this.treeView.GetSelectedItem() as DigitalSignageMultiResourcePresenter;

            if (selectedDigitalSignageGroup != null) {
                parent = selectedDigitalSignageGroup;
            }

            return new DigitalSignageResourceController(parent);
        }

        private DigitalSignageSequence GetDigitalSignageSequence(Session session) {
            // Looks the sequence up by key in the given session.
            if (this.defaultDigitalSignageSequenceKey != null) {
                return session.GetObjectByKey<DigitalSignageSequence>(this.defaultDigitalSignageSequenceKey.Value);
            } else {
                Settings settings = Settings.GetSettings(session);
                return settings.DefaultDigitalSignageSequence;
            }
        }

        private void SetupFtpServerDigitalSignage() {
            DirectoryInfoEx directory = DiLandApp.Core.FileSystemEntries.FtpServerIdleFinalDirectory;
            // Does nothing when the folder holds no files.
            if (directory.CountFiles(true, "*.*") > 0) {
                var hideFile = DiLandApp.Core.FileSystemEntries.FtpServerIdleFilesToHideFile;
                // Names listed in the hide file are passed to the chooser together with the file
                // names.
                IList<string> toHideFiles = hideFile.ReadAllLinesOrEmpty();

                // Lists every file in the folder and its subfolders by bare name, without a path,
                // sorted by name.
                var fileNames = System.IO.Directory.GetFiles(directory.FullName, "*.*", System.IO.SearchOption.AllDirectories)
                    .Distinct().Select(x => System.IO.Path.GetFileName(x)).OrderBy(x => x);

                ChooserProcessView control = new ChooserProcessView(
                    fileNames,
                    null,
                    null,
                    true,
                    toHideFiles.ToArray()
                );

                ViewUtils.OpenDialog(this, "S_Config_DigitalSignage_SelectFilesToHide", control, () => {
                    // Overwrites the hide file with exactly the current selection. Choosing
                    // nothing leaves it empty.
                    File.WriteAllLines(hideFile.FullName, control.SelectedItems.Cast<string>().ToArray());
                });
            }
        }

        private void WhenTreeViewPresentationChanged(object sender, EventArgs e) {
            // Commits everything pending in the view's unit of work, not only the tree change.
            this.UnitOfWork.CommitChanges();
        }
	}
}
