/*
 * A navigation step that collects photos, as single files or whole folders, from drag and drop or
 * from file and folder dialogs. Add counts the photos on a pool thread, but it changes the lists
 * and the running total only through the Dispatcher, so the UI thread owns all of that state.
 * OnLoaded fixes the accepted range and refreshes the message. Confirm checks the total against
 * the range's minimum. It then turns the collected paths into media items under one ListMediaGroup
 * and stores that group in ViewState.MediaGroup for the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class DragOrSelectPhotosView : OrderViewBase, IConfirmable
    {
        static DragOrSelectPhotosView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragOrSelectPhotosView), new FrameworkPropertyMetadata(typeof(DragOrSelectPhotosView)));
        }

        public DragOrSelectPhotosView()
            : base(null)
        {
            // Without this, WPF does not route drop events here, and OnPreviewDrop never sees
            // dragged paths.
            this.AllowDrop = true;
        }

        /// <summary>
        /// Only the minimum is enforced. The user stays on this view with an alert when too few
        /// photos are added. Otherwise folders are placed before files, and Position runs on across
        /// both. For example, 2 folders and 3 files give groups at 0 and 1 with SystemPosition 0,
        /// and files at 2, 3 and 4 with SystemPosition 1.
        /// </summary>
        public bool Confirm()
        {
            // Comprobamos el límite de fotos a importar
            string alertMessage = null;
            if (this.numberOfAddedPhotos < this.range.Minimum)
            {
                alertMessage = this.range.Minimum == 1
                                ? "S_Views_DragOrSelectPhotos_AddOneOrMorePhotosAlert"
                                : LocManager.GetString("S_Views_DragOrSelectPhotos_AddMinPhotosAlert", range.Minimum);
            }

            if (!string.IsNullOrEmpty(alertMessage))
            {
                ViewUtils.DisplayMessage(this, alertMessage, null);
                return false;
            }

            // Preparamos los elementos a importar y fijamos ViewState.MediaGroup.
            var acceptor = Helpers.Helper.GetDrariNooryMediaGroupAcceptor(false);
            var mediaItemList = new List<MediaItem>();
            int position = 0;
            foreach (var directory in this.addedDirectories)
            {
                var mediaGroup = new DrariNooryMediaGroup(ViewState.Order, directory, acceptor) { SystemPosition = 0, Position = position++ };
                mediaItemList.Add(mediaGroup);
            }

            foreach (var file in this.addedFiles)
            {
                var mediaItem = new FilePhotoItem(ViewState.Order, file, null, new System.IO.FileInfo(file).Name) { SystemPosition = 1, Position = position++ };
                mediaItemList.Add(mediaItem);
            }

            // The wrapper is built from the finished list, and each item's Parent is pointed back
            // at it afterwards, so every item knows the group that ViewState now holds.
            var mediaGroupWrapper = new ListMediaGroup(null, string.Empty, mediaItemList);
            ViewState.MediaGroup = mediaGroupWrapper;
            foreach (var mediaItem in mediaItemList)
            {
                mediaItem.Parent = mediaGroupWrapper;
            }
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // UpdateAddedPhotos writes through this field without a null check, so the template
            // must supply a TextBlock named PART_Message before OnLoaded runs.
            this.messageTextBlock = this.GetTemplateChild("PART_Message") as TextBlock;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            var product = ViewState.Product;
            if (product == null)
            {
                // With no product, any count from 1 upward is accepted.
                this.range = new Range<int>(1, int.MaxValue);
			}
			else
			{
				var orderLineContext = ViewState.GetOrderLineContext();
				this.range = product.GetRangeOfAcceptedPhotos(orderLineContext);
			}

            // Adding photos to an existing order overrides the product's range, so one photo is
            // enough here.
            if (ViewState.IsAddingPhotos)
            {
                this.range = new Range<int>(1, int.MaxValue);
            }

            this.UpdateAddedPhotos();
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop gives full paths. Files and folders can be mixed, and Add tells them
                // apart one by one.
                string[] fileSystemItems = (string[])e.Data.GetData(DataFormats.FileDrop);
                this.Add(fileSystemItems);
            }
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("AddDirectory", this.AddDirectory);
            r.Register("AddFiles", this.AddFiles);
        }

        private void Add(string fileSystemItem)
        {
            Add(new[] { fileSystemItem });
        }

        /// <summary>
        /// An empty array returns before the wait layer is shown, so there is nothing to hide
        /// afterwards. Each file counts as one photo whatever its extension. Adding the same path
        /// twice counts it twice. An item that throws an access or IO error is skipped silently,
        /// and the message is still refreshed after it. The finally block hides the wait layer even
        /// if an unexpected exception ends the loop.
        /// </summary>
        private void Add(string[] fileSystemItems)
        {
            // Add all input FileSystemItem into internal lists of directories and paths. 
            if (fileSystemItems.Length == 0) return;
            this.FindAncestor<IOrderView>().DisplayWait();
            ThreadPool.QueueUserWorkItem(state1 =>
            {
                Thread.Sleep(150); // As (sometimes) the wait layer doesn't appear fast enough we wait a bit.

                try
                {
                    foreach (string fileSystemItem in fileSystemItems)
                    {
                        try
                        {
                            if (PathUtils.IsFilePath(fileSystemItem))
                            {
                                // Invoke is synchronous, so the worker waits until the UI thread
                                // has updated the total before it moves to the next item.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.numberOfAddedPhotos += 1;
                                    this.addedFiles.Add(fileSystemItem);
                                }));
                            }
                            else
                            {
                                // Enumerating folders recursively can be slow, so it runs on the
                                // worker thread. The pattern matches extensions that start with
                                // ".jp". A folder with a.jpg, sub/b.jpeg and c.png counts 2.
                                int count = Directory.EnumerateFiles(fileSystemItem, "*.jp*", SearchOption.AllDirectories).Count();
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.numberOfAddedPhotos += count;
                                    this.addedDirectories.Add(fileSystemItem);
                                }));
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                        catch (IOException)
                        {
                        }

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.UpdateAddedPhotos();
                        }));
                    }
                }
                finally
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.FindAncestor<IOrderView>().HideWait();
                    }));
                }
            });
        }

        private void AddDirectory()
        {
            // A null result means the dialog was cancelled, and nothing is added.
            var directory = DialogUtils.SelectDirectory("FlexyCompositionEditorAddPhotos");
            if (directory != null)
            {
                this.Add(directory.FullName);
            }
        }

        private void AddFiles()
        {
            var files = DialogUtils.SelectFilesToOpen("FlexyCompositionEditorAddPhotos", "Images|*.jpg;*.jpeg;*.png;*.bmp");
            // Every chosen file counts as one photo, including png and bmp files.
            this.Add(files.ToArray());
        }

        /// <summary>
        /// The count line always appears. A second line about the minimum is added only when the
        /// minimum is not 1.
        /// </summary>
        private void UpdateAddedPhotos()
        {
            string text = string.Empty;
            if (this.range.Minimum != 1)
            {
                text = LocManager.GetString("S_Views_DragOrSelectPhotos_AddMinPhotosText", range.Minimum);
            }

            string message = LocManager.GetString("S_Views_DragOrSelectPhotos_NumberOfAddedPhotos", this.numberOfAddedPhotos);

            if (text.HasContent())
            {
                message += "\n" + LocManager.GetString(text);
            }

            this.messageTextBlock.Text = message;
        }

        /// <summary>
        /// Paths are kept in the order they were added, and Confirm reads them in that order to
        /// assign positions.
        /// </summary>
        private readonly List<string> addedDirectories = new List<string>();
        private readonly List<string> addedFiles = new List<string>();
        private TextBlock messageTextBlock;
        /// <summary>
        /// Files count 1 each and folders count their matching files. Only the UI thread changes
        /// this total.
        /// </summary>
        private int numberOfAddedPhotos;
        /// <summary>
        /// Set in OnLoaded. Confirm and UpdateAddedPhotos read its Minimum.
        /// </summary>
        private Range<int> range;
    }
}
