/*
 * Shows a 3D preview of the first Product3dItem among the files selected in the navigator's view
 * state, and lets the user change its order quantity. On load, the model file is read as a WPF
 * Model3D and shown in the template's visual. For ".obj" files the read runs on a background task,
 * and for any other file it runs on the calling thread. The measured volume and size are written
 * back into the item and shown through the string dependency properties. Confirm copies the edited
 * quantity back into the same item.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using Elvozo;
    using Elvozo.Cameras;
    using Elvozo.Visuals;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.WindowsApp;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Threading;

    using Material = System.Windows.Media.Media3D.Material;
    using TaskScheduler = System.Threading.Tasks.TaskScheduler;

    /// <summary>
    /// The template's named parts are cached in OnApplyTemplate and then used by OnLoaded, LoadObj
    /// and DisplayModel3DInfo, so the template must be applied before the view loads.
    /// </summary>
    public class PreviewProduct3dView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// These back the bound display values: two formatted strings that default to "" and the
        /// quantity, which defaults to 1.
        /// </summary>
        public static readonly DependencyProperty Product3dMeshVolumeProperty;
        public static readonly DependencyProperty Product3dQuantityProperty;
        public static readonly DependencyProperty Product3dSizeProperty;

        private SceneCamera camera;
        private FrameworkElement container;
        private AssimpModelVisual3D contentVisual;

        /// <summary>
        /// This is set in OnLoaded. DisplayModel3DInfo writes the measured values into it and
        /// Confirm writes the quantity into it.
        /// </summary>
        private Product3dItem currentItem;

        static PreviewProduct3dView()
        {
            Product3dMeshVolumeProperty = DependencyProperty.Register("Product3dMeshVolume", typeof (string), typeof (PreviewProduct3dView), new PropertyMetadata(""));
            Product3dQuantityProperty = DependencyProperty.Register("Product3dQuantity", typeof (int), typeof (PreviewProduct3dView), new PropertyMetadata(1));
            Product3dSizeProperty = DependencyProperty.Register("Product3dSize", typeof (string), typeof (PreviewProduct3dView), new PropertyMetadata(""));

            // This lets the view pick its template from the style keyed to this type, and that
            // template must provide the PART_ elements looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PreviewProduct3dView), new FrameworkPropertyMetadata(typeof (PreviewProduct3dView)));
        }

        public PreviewProduct3dView() : base(null)
        {
        }

        public string Product3dMeshVolume
        {
            get { return (string) GetValue(Product3dMeshVolumeProperty); }
            set { SetValue(Product3dMeshVolumeProperty, value); }
        }

        public int Product3dQuantity
        {
            get { return (int) GetValue(Product3dQuantityProperty); }
            set { SetValue(Product3dQuantityProperty, value); }
        }

        public string Product3dSize
        {
            get { return (string) GetValue(Product3dSizeProperty); }
            set { SetValue(Product3dSizeProperty, value); }
        }

        /// <summary>
        /// Commits the quantity edited on screen into the selected item. It always returns true, so
        /// confirmation never blocks.
        /// </summary>
        public bool Confirm()
        {
            currentItem.Quantity = Product3dQuantity;
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            contentVisual = (AssimpModelVisual3D) GetTemplateChild("PART_ContentVisual");
            camera = (SceneCamera) GetTemplateChild("PART_Camera");
            container = (FrameworkElement) GetTemplateChild("PART_Container");
        }

        /// <summary>
        /// Takes the first Product3dItem from the selected files and starts the quantity at the
        /// item's value. The wait indicator is shown before loading and is hidden only by
        /// DisplayModel3DInfo, after a successful load.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            var viewNavigator = ViewNavigator;
            currentItem = viewNavigator.ViewState.SelectedGenericFiles.OfType<Product3dItem>().FirstOrDefault();
            Product3dQuantity = currentItem.Quantity;
            var fileName = currentItem.FullFile.FullName;

            this.FindAncestor<IOrderView>().DisplayWait();
            LoadObj(fileName);
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("IncrementQuantity", () => Product3dQuantity += 1);
            // The quantity is kept at a minimum of 1: 3 becomes 2, and 1 stays 1. Incrementing has
            // no upper limit.
            r.Register("DecrementQuantity", () => Product3dQuantity = Math.Max(1, Product3dQuantity - 1));
        }

        /// <summary>
        /// This must run on the UI thread, because it sets dependency properties and the
        /// container's visibility. Both load paths call it only on that thread.
        /// </summary>
        private void DisplayModel3DInfo(Model3D model)
        {
            var model3DInfo = Model3DUtils.GetModel3DInfo(model);

            // set data in product and display them in the screen
            currentItem.MeshVolume = model3DInfo.MeshVolume;
            currentItem.BoundsVolume = model3DInfo.BoundsVolume;
            currentItem.Size = model3DInfo.Size;
            // The volume is divided by 1000 to label it as cm3. For example, 12345 gives "12.35
            // cm3" (separators depend on the current culture).
            Product3dMeshVolume = string.Format("{0:N2} cm3", model3DInfo.MeshVolume/1000); // cm3
            // Each axis is divided by 10 for centimetres. For example, a size of 100, 50, 25 gives
            // "10.0 x 5.0 x 2.5 cm".
            Product3dSize = string.Format("{0:N1} x {1:N1} x {2:N1} cm", model3DInfo.Size.X/10, model3DInfo.Size.Y/10, model3DInfo.Size.Z/10);
            container.Visibility = Visibility.Visible;
            // The container stays hidden until this point, so a failed load never shows the empty
            // viewport.
            this.FindAncestor<IOrderView>().HideWait();
        }

        /// <summary>
        /// ".obj" files (matched without regard to case) go through ReaderObj on a worker task, and
        /// the rest go through the visual's own importer synchronously. Both paths use the view
        /// state's colour as the default material, or dark gray when no colour is set.
        /// </summary>
        private void LoadObj(string fileName)
        {
            if (fileName.ToLower().EndsWith(".obj"))
            {
                Model3D wpf3DModel = null;
                var readerObj = new ReaderObj();
                readerObj.IgnoreErrors = false;
                Brush materialBrush = Brushes.DarkGray;
                if (ViewState.Product3dColor != null)
                {
                    materialBrush = (Brush) new BrushConverter().ConvertFromInvariantString(ViewState.Product3dColor.MaterialColor);    
                }
                // A frozen brush can be used from another thread, which is needed because the
                // DiffuseMaterial that wraps it is created inside the worker task.
                materialBrush.Freeze();

               
                // Exceptions are caught inside the task, so it never faults. On failure,
                // wpf3DModel stays null and the continuation does nothing.
                var loadObjTask = new Task(() =>
                                            {
                                                try
                                                {
                                                    string folder = Path.GetDirectoryName(fileName);

                                                    var defaultMaterial = new DiffuseMaterial(materialBrush);

                                                    // Loade 3D model form file
                                                    wpf3DModel = readerObj.ReadModel3D(fileName, folder, defaultMaterial);

                                                    // Freeze model so we can use it in multiple viewports
                                                    if (wpf3DModel != null)
                                                        wpf3DModel.Freeze();
                                                }
                                                catch (Exception ex)
                                                {
                                                    DiLandApp.Core.Logger.Error(ex);
                                                    // Error handling is posted to the dispatcher because
                                                    // this catch runs on a worker thread. It shows an
                                                    // error dialog and then starts the fatal error task.
                                                    Dispatcher.BeginInvoke(new Action(() =>
                                                                            {
                                                                                DialogUtils.ShowError(this,"Questo file non è un modello 3D riconosciuto dal sistema.");
                                                                                ViewNavigator.StartTask(new FatalErrorOrderViewTask(), false, true);
                                                                            }));
                                                }
                                            });
                // LoadObj is called from OnLoaded, so the current synchronization context is the
                // UI one, and this continuation can touch the visual, the camera and the
                // container. The model was frozen so that it can cross from the worker thread to
                // this one.
                loadObjTask.ContinueWith(_ =>
                                        {
                                            if (wpf3DModel != null)
                                            {
                                                contentVisual.Content = wpf3DModel;
                                                camera.Refresh();
                                                DisplayModel3DInfo(wpf3DModel);
                                            }
                                        }, TaskScheduler.FromCurrentSynchronizationContext());

                loadObjTask.Start();
            }
            else
            {
                // For files other than ".obj", the default material must be set before Source, so
                // that the importer can use it when the file loads.
                Brush materialBrush = Brushes.DarkGray;
                if (ViewState.Product3dColor != null)
                {
                    materialBrush = (Brush)new BrushConverter().ConvertFromInvariantString(ViewState.Product3dColor.MaterialColor);
                }
                materialBrush.Freeze();
                contentVisual.DefaultMaterial = new DiffuseMaterial(materialBrush);

                contentVisual.Source = new Uri(fileName, UriKind.Absolute);
                camera.Refresh();

                // The file is read a second time with the visual's importer, because Source alone
                // gives no Model3D to measure. Any failure is logged and handled the same way as
                // in the ".obj" path.
                try
                {
                     // load the file again using assimp and display information about the model
                    var wpf3DModel = contentVisual.UsedAssimpWpfImporter.ReadModel3D(fileName);
                    DisplayModel3DInfo(wpf3DModel);
                }
                catch (Exception ex)
                {
                    DiLandApp.Core.Logger.Error(ex);
                    Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                DialogUtils.ShowError(this, "Questo file non è un modello 3D riconosciuto dal sistema.");
                                                ViewNavigator.StartTask(new FatalErrorOrderViewTask(), false, true);
                                            }));
                }
            }
        }
    }
}
