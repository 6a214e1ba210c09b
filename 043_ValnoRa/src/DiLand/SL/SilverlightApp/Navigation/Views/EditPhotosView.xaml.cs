/*
 * Code-behind for a list box of photos that the user edits before ordering. On load it fills the
 * list from the navigator's order state, queues the photos with the photo loader and selects the
 * first one. Every single-photo action goes through ManagePhoto, which picks the selected item
 * and, if it is not loaded yet, runs FullLoad before the action. Edits change the item's image
 * command list, copy it to the composition and rebuild the tiny preview file on a background task.
 * The auto-enhance toggles also refresh the accent colour on their buttons, and the all-photo run
 * uses a BackgroundWorker held in a field that is cancelled on unload or when a new run starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Popups.ProcessView;
using ValnoRa.DiLand.SL.SilverlightApp.ProcessView;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using System.Xml.Linq;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class EditPhotosView : UserControl
    {
        public EditPhotosView()
        {
            InitializeComponent();
            this.Loaded += WhenLoaded;
            this.Unloaded += WhenUnloaded;
            // The view is its own DataContext, so XAML bindings resolve against its properties
            // such as ItemHeight and ItemWidth.
            this.DataContext = this;

            // Both sizes start at 300, which replaces the registered metadata default of 100; the
            // resize methods step from this value in increments of 50.
            this.ItemHeight = 300;
            this.ItemWidth = 300;
        }

        #region Properties (6) 

        // Using a DependencyProperty as the backing store for ItemHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(EditPhotosView), new PropertyMetadata(100d));
        // Using a DependencyProperty as the backing store for ItemWidth.  This enables animation, styling, binding, etc...
        
public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(EditPhotosView), new PropertyMetadata(100d));
        /// <summary>
        /// Auto-enhance value of the selected photo. It is 0 when nothing is selected, when the
        /// selection has an error, or when the photo has no auto-enhance command.
        /// UpdateImageCommandButtons reads it to colour the single-photo button.
        /// </summary>
        public double CorrectionValueAutoEnhance
        {
            get { return this.GetOrDefault(ImageEffect.AutoEnhance); }
        }

        /// <summary>
        /// Yields 1 only when ItemsSource is a collection of PhotoItems and every photo has a
        /// positive auto-enhance value; otherwise it yields 0. An empty collection also gives 1,
        /// because All is true for no elements. AutoEnhanceAll reads this value to choose between
        /// removing and adding.
        /// </summary>
        public double CorrectionValueAutoEnhanceAll
        {
            get
            {
                double result = 0;

                var itemsSource = lb.ItemsSource as ICollection<PhotoItem>;
                if (itemsSource != null && itemsSource.All(p => GetOrDefault(p, ImageEffect.AutoEnhance) > 0))
                    result = 1;

                return result;
            }
        }

        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        #endregion Properties 

        #region Methods (10) 

        // Public Methods (10) 

        public void ChangeFilter()
        {
            // Opens the filter dialog on the original thumbnail, with the photo's current filter
            // passed in. The first callback applies only a non-null choice, copies the commands to
            // the composition and rebuilds the tiny file on a pool thread. The second callback is
            // empty, so closing the dialog any other way changes nothing.
            ManagePhoto(photoItem =>
                {
                    var pwrap = new ChangeFilterProcessView(photoItem.OriginalThumbFile.FullName, photoItem.CurrentFilterId);
                    ViewUtils.OpenDialog(this,
                           string.Empty,
                           pwrap,
                           () =>
                           {
                               var selectedFilter = pwrap.SelectedFilter;
                               if (selectedFilter != null)
                               {
                                   photoItem.SetFilter(selectedFilter.Id);
                                   photoItem.CopyImageCommandToComposition();
                                   Task.Factory.StartNew(() =>
                                   {
                                       photoItem.GenerateUpdateTinyFile();
                                   });
                               }
                           }
                           , () => { });
                });
        }

        /// <summary>
        /// Blocks moving on only when no composition item is current and the quantities of all
        /// listed photos add up to 0. For example, quantities 0, 0 and 0 show the message and
        /// return false, while 0, 2 and 0 return true. When a composition item is current, the
        /// check is skipped.
        /// </summary>
        public Boolean ConfirmView()
        {
            Boolean result = true;

            var vn = ViewUtils.GetNavigator(this);
            if (vn.ViewState.CurrentCompositionOrderItem == null)
            {
                var itemsSource = lb.ItemsSource as ICollection<PhotoItem>;
                if (itemsSource.Sum(x => x.Quantity) == 0)
                {
                    MessageBox.Show(LocManager.GetString("S_Messages_NoPhotosOrdered"));
                    result = false;
                }
            }
  
            return result;
        }

        /// <summary>
        /// Shrinks both sizes by 50 down to a floor of 200. From 300 it goes to 250, then to 200,
        /// and after that further calls do nothing. Only the height is checked, so the width simply
        /// follows it.
        /// </summary>
        public void DecrementPhotoSize()
        {
            if (this.ItemHeight > 200)
            {
                this.ItemHeight -= 50;
                this.ItemWidth -= 50;
            }
        }

        /// <summary>
        /// Lowers the quantity of each selected photo by one, but never below 0.
        /// </summary>
        public void DecrementQuantity()
        {
            foreach (PhotoItem photo in lb.SelectedItems)
                if (photo.Quantity > 0)
                    photo.Quantity--;
        }

        public void EditPhoto()
        {
            ManagePhoto(photoItem =>
                {
                    // GetCropSize is called before CropRect is read, so currentCrop is taken after
                    // that call has run.
                    photoItem.GetCropSize();
                    // The dialog receives an array copy of the commands. When the first callback
                    // runs, the item's list is cleared and refilled from pwrap.GetCommands().
                    var commands = photoItem.Commands.ToList();

                    var currentCrop = photoItem.CropRect;

                    var pwrap = new EditImageProcessView(photoItem.TinyFile.FullName, photoItem.ApplyCrop, photoItem.CompositionOrderItem == null, currentCrop, new Size(photoItem.PixelWidth, photoItem.PixelHeight), commands.ToArray());
                    ViewUtils.OpenDialog(this,
                                string.Empty,
                                pwrap,
                                () =>
                                {
                                    photoItem.Commands.Clear();
                                    photoItem.Commands.AddRange(pwrap.GetCommands());

                                    var newCrop = pwrap.NewFixedCropRect;
                                    // An empty crop rectangle turns cropping off and leaves the
                                    // old CropRect stored. Any other rectangle replaces it and
                                    // turns cropping on.
                                    if (newCrop.IsEmpty)
                                        photoItem.ApplyCrop = false;
                                    else
                                    {
                                        photoItem.CropRect = newCrop;
                                        photoItem.ApplyCrop = true;
                                    }

                                    photoItem.CopyImageCommandToComposition();
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        photoItem.GenerateUpdateTinyFile();
                                    }));
                                }
                                , () => { });
                });
        }

        /// <summary>
        /// Toggles auto-enhance for the whole list. If every photo already has it, the command is
        /// removed from each photo; otherwise it is added, with value 1, to those that lack it. For
        /// example, with three photos of which two are enhanced, the all-value is 0, so only the
        /// third gets the command, and needUpdate holds just that photo.
        /// </summary>
        public void AutoEnhanceAll()
        {
            Boolean newValue = this.CorrectionValueAutoEnhanceAll > 0;

            var items = lb.ItemsSource as IEnumerable<PhotoItem>;

            var needUpdate = new List<PhotoItem>();
            foreach (var item in items)
            {
                Boolean changed = false;
                var command = item.Commands.FirstOrDefault(c => c.Effect == ImageEffect.AutoEnhance);
                if (newValue)
                {
                    if (command != null)
                    {
                        item.Commands.Remove(command);
                        changed = true;
                    }
                }
                else
                {
                    if (command == null)
                    {
                        item.Commands.Add(new ImageCommand(ImageEffect.AutoEnhance, 1));
                        changed = true;
                    }
                }
                if (changed)
                    needUpdate.Add(item);
            }
            // The buttons are refreshed right after the command lists change and before any tiny
            // file is rebuilt, so their colours follow the new state at once.
            this.UpdateImageCommandButtons();

            // CancelAsync only sets CancellationPending. The loop below checks
            // enhanceWorker.CancellationPending before each item and returns there.
            if (enhanceWorker != null && enhanceWorker.IsBusy)
                enhanceWorker.CancelAsync();
            enhanceWorker = new BackgroundWorker();
            enhanceWorker.WorkerSupportsCancellation = true;
            enhanceWorker.DoWork += (ss, ee) =>
            {
                foreach (var item in needUpdate)
                {
                    if (enhanceWorker.CancellationPending) return;
                    item.CopyImageCommandToComposition();
                    // The lock on this serializes tiny-file rebuilds with the same lock in
                    // AutoEnhance, so those two rebuilds never run at the same time.
                    lock (this)
                    {
                        item.GenerateUpdateTinyFile();
                    }
                }
            };
            enhanceWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Toggles auto-enhance on the selected photo: it adds the command with value 1 when it is
        /// missing and removes it otherwise. The rebuild runs on a pool thread under the same lock
        /// as AutoEnhanceAll.
        /// </summary>
        public void AutoEnhance()
        {
            ManagePhoto(photoItem =>
                    {
                        var command = photoItem.Commands.FirstOrDefault(c => c.Effect == ImageEffect.AutoEnhance);
                        if (command == null)
                            photoItem.Commands.Add(new ImageCommand(ImageEffect.AutoEnhance, 1));
                        else
                            photoItem.Commands.Remove(command);
                        photoItem.CopyImageCommandToComposition();
                        Task.Factory.StartNew(new Action(() =>
                                {
                                    lock (this)
                                    {
                                        photoItem.GenerateUpdateTinyFile();
                                    }
                                }));
                    });
            UpdateImageCommandButtons();
        }

        public void IncrementPhotoSize()
        {
            // The bound is checked before the step, so the final height can end up to 50 above 1.5
            // times ThumbMaxSize. The width grows together with the height.
            if (this.ItemHeight < PhotoItem.ThumbMaxSize * 1.5)
            {
                this.ItemHeight += 50;
                this.ItemWidth += 50;
            }
        }

        /// <summary>
        /// Raises the quantity of each selected photo by one. There is no upper limit here.
        /// </summary>
        public void IncrementQuantity()
        {
            foreach (PhotoItem photo in lb.SelectedItems)
                photo.Quantity++;
        }

        /// <summary>
        /// Opens the full editor for the selected photo. The first callback copies the frame id
        /// (null when no frame is chosen), the quantity and the composition item from the dialog.
        /// The second callback restores the composition from the dialog's original XML, or drops it
        /// when that XML is null. Both paths raise PreviewControl so the bound preview refreshes.
        /// </summary>
        public void FullEdit()
        {
            ManagePhoto(photoItem =>
            {
                FullEditImageProcessView pwrap = new FullEditImageProcessView(photoItem);
                ViewUtils.OpenDialog(this,
                            string.Empty,
                            pwrap,
                            () =>
                            {
                                photoItem.FrameId = pwrap.SelectedFrame == null ? null : pwrap.SelectedFrame.Id;
                                photoItem.Quantity = pwrap.Quantity;

                                photoItem.CompositionOrderItem = pwrap.CompositionOrderItem;

                                photoItem.OnPropertyChanged("PreviewControl");
                            }, () =>
                            {
                                if (photoItem.CompositionOrderItem != null)
                                {
                                    if (pwrap.OriginalCompositionXml == null)
                                    {
                                        //S-a tolto la composizione
                                        photoItem.CompositionOrderItem = null;
                                    }
                                    else
                                    {
                                        // The composition is rebuilt from the XML snapshot, and
                                        // image and font providers are set on the new object,
                                        // because it is a fresh instance.
                                        photoItem.CompositionOrderItem.Composition = new FlexyComposition(XElement.Parse(pwrap.OriginalCompositionXml));
                                        photoItem.CompositionOrderItem.Composition.ImageProvider = new MyFlexyImageProvider(null);
                                        photoItem.CompositionOrderItem.Composition.FontProvider = new MyFlexyFontProvider(null);
                                    }
                                }
                                photoItem.OnPropertyChanged("PreviewControl");
                            });
            });
        } 

        #endregion Methods

        #region Methods

            /// <summary>
            /// Does nothing when the selection is not a PhotoItem or when the item has its Error
            /// flag set. For an item that is not loaded, FullLoad runs through
            /// ViewUtils.RunAsyncAction and the action is passed as the completion. For a loaded
            /// item, the action runs at once on the calling thread.
            /// </summary>
            private void ManagePhoto(Action<PhotoItem> action)
            {
                PhotoItem photoItem = lb.SelectedItem as PhotoItem;
                if (photoItem == null || photoItem.Error)
                    return;

                if (!photoItem.Loaded)
                {
                    ViewUtils.RunAsyncAction(
                        this,
                        () => photoItem.FullLoad(),
                        () => action(photoItem));
                }
                else
                    action(photoItem);
            }

            #endregion

            #region -- EventHandlers --

            /// <summary>
            /// Hides the set-quantity control on every item. It shows the product quantity only for
            /// products that are not compositions.
            /// </summary>
            private void WhenLoaded(object sender, RoutedEventArgs e)
            {
                OrderViewState ovs = ViewUtils.GetNavigator(this).ViewState;

                var items = ovs.GetCurrentPhotosToEdit();
                foreach (var item in items)
                {
                    item.SetQuantityVisibility = Visibility.Collapsed;
                    if (item.Product.IsComposition)
                        item.ProductQuantityVisibility = Visibility.Collapsed;
                    else
                        item.ProductQuantityVisibility = Visibility.Visible;
                }

                lb.ItemsSource = items;
                // The handler is attached before SelectedIndex is set to 0, so selecting the first
                // item also refreshes the auto-enhance buttons.
                lb.SelectionChanged += lb_SelectionChanged;
                if (items.Count > 0)
                    lb.SelectedIndex = 0;

                // The photo loader receives a list copy of the items, not the collection bound to
                // the list box.
                ovs.PhotoLoader.Enqueue(items.ToList());
            }

            private void lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                UpdateImageCommandButtons();
            }
            

            #endregion

            #region -- Helpers --

            private void UpdateImageCommandButtons()
            {
                // Buttons whose value is positive get the ViewAccentBrush resource, and the others
                // are made transparent.
                var accent = this.FindResource("ViewAccentBrush") as Brush;
                this.btAuto.Background = this.CorrectionValueAutoEnhance > 0 ? accent : Brushes.Transparent;
                this.btAutoAll.Background = this.CorrectionValueAutoEnhanceAll > 0 ? accent : Brushes.Transparent;
            }

            /// <summary>
            /// Clears the list and asks a running all-photo worker to stop.
            /// </summary>
            private void WhenUnloaded(Object sender, RoutedEventArgs e)
            {
                lb.ItemsSource = null;
                if (enhanceWorker != null && enhanceWorker.IsBusy)
                    enhanceWorker.CancelAsync();
            }

            /// <summary>
            /// The lambda writes to the captured result. When the selected photo is already loaded,
            /// the lambda runs before the return; when ManagePhoto skips the photo, 0 is returned.
            /// </summary>
            private double GetOrDefault(ImageEffect effect)
            {
                double result = 0;
                this.ManagePhoto(photoItem => result = this.GetOrDefault(photoItem, effect));
                return result;


            }

            /// <summary>
            /// Takes the first command with the given effect and returns its Value, or 0 when the
            /// photo has no such command.
            /// </summary>
            private double GetOrDefault(PhotoItem photoItem, ImageEffect effect)
            {
                double result = 0;

                var command = photoItem.Commands.FirstOrDefault(c => c.Effect == effect);
                if (command != null)
                    result = command.Value;
                return result;
        }

        #endregion

        /// <summary>
        /// Worker for AutoEnhanceAll. It is replaced on each run and cancelled on unload.
        /// </summary>
        private BackgroundWorker enhanceWorker;
        
    }
}
