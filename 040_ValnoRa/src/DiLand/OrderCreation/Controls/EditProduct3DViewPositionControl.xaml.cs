/*
 * Lets the user position a product's image on a 3D view and adjust the camera, then stores the
 * result in the Product3DView on Confirm. The view constructor loads the preview, mask and overlay
 * images and parses the view's Viewport3D XAML. It then copies the stored values into st
 * (ScaleX/ScaleY), tt (X/Y), rt (Angle) and Camera. Named commands step these values by fixed
 * amounts, and dragging the thumb with M held moves tt. The parameterless constructor leaves view
 * null, so ResetViewportParameters and Confirm depend on the view constructor having been used.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Elvozo.Cameras;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Imaging;
using System.Windows.Media.Media3D;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for EditProduct3DViewPositionControl.xaml
    /// </summary>
    public partial class EditProduct3DViewPositionControl : UserControl, IConfirmable
    {
        /// <summary>
        /// Maps each command name to the action registered in the constructor.
        /// </summary>
        private readonly CommandRegistry registry;
        private readonly Product3DView view;
        public EditProduct3DViewPositionControl()
        {
            InitializeComponent();

            registry = new CommandRegistry(this);
            // Steps are 2 units for X and Y, 1 for the angle and 0.05 for each scale; no limits
            // are applied.
            registry.Register("IncX", () =>
            {
                tt.X += 2;
            });
            registry.Register("DecX", () =>
            {
                tt.X -= 2;
            });
            registry.Register("IncY", () =>
            {
                tt.Y += 2;
            });
            registry.Register("DecY", () =>
            {
                tt.Y -= 2;
            });
            registry.Register("IncAngle", () =>
            {
                rt.Angle += 1;
            });
            registry.Register("DecAngle", () =>
            {
                rt.Angle -= 1;
            });
            registry.Register("IncScaleX", () =>
            {
                st.ScaleX += .05;
            });
            registry.Register("DecScaleX", () =>
            {
                st.ScaleX -= .05;
            });
            registry.Register("IncScaleY", () =>
            {
                st.ScaleY += .05;
            });
            registry.Register("DecScaleY", () =>
            {
                st.ScaleY -= .05;
            });
            registry.Register("ResetViewportParameters", ResetViewportParameters);
        }

        /// <summary>
        /// Resets the stored values first, then reloads them so the controls show the reset state.
        /// </summary>
        private void ResetViewportParameters()
        {
            view.ResetViewportParameters();
            LoadViewportParameters();
        }

        /// <summary>
        /// A stored scale of zero is replaced with 1 on the view itself, so the corrected value is
        /// also what Confirm writes back unless it is changed.
        /// </summary>
        private void LoadViewportParameters()
        {
            //st.ScaleX <> 0 while view.ViewportScaleX == 0
            if (view.ViewportScaleX == 0)
                view.ViewportScaleX = 1;
            if (view.ViewportScaleY == 0)
                view.ViewportScaleY = 1;
            st.ScaleX = view.ViewportScaleX;
            st.ScaleY = view.ViewportScaleY;
            tt.X = view.ViewportX;
            tt.Y = view.ViewportY;
            rt.Angle = view.ViewportRotationAngle;

            Camera.Heading = view.CameraHeading;
            Camera.Attitude = view.CameraAttitude;
            Camera.Bank = view.CameraBank;
            Camera.IsDistancePercent = true;
            Camera.Distance = view.CameraDistance;
            Camera.Offset = new Vector3D(view.CameraOffsetX, view.CameraOffsetY, view.CameraOffsetZ);
        }

        public EditProduct3DViewPositionControl(Product3DView view)
            : this()
        {
            this.view = view;
            var imageFile = DiLandApp.Core.FileSystemEntries.SampleHorizontalImageFile.FullName;
            var imageSource = GetImageSource(view.PreviewImage);
            var opacityMask = GetImageSource(view.ImagePositionOpacityMask);
            var overlayImageSource = GetImageSource(view.OverlayImage);
            // Without a mask the preview goes to BackgroundImage; with a mask it goes to
            // ForegroundImage, clipped by the mask; without a preview neither image is set.
            if (imageSource != null && opacityMask == null)
            {
                BackgroundImage.Source = imageSource;
            }
            else if (imageSource != null && opacityMask != null)
            {
                ForegroundImage.Source = imageSource;
                ForegroundImage.OpacityMask = new ImageBrush(opacityMask);
            }
            OverlayImage.Source = overlayImageSource;

            // The XAML file is resolved in the images directory; ReadAllText throws if it is
            // missing.
            var viewXamlFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(view.Viewport3DFile).FullName;
            var xaml = File.ReadAllText(viewXamlFile);
            // Each %MYIMAGE% placeholder gets the sample horizontal image path, not the product's
            // preview.
            xaml = xaml.Replace("%MYIMAGE%", imageFile);
            var viewport = (Viewport3D)XamlReader.Parse(xaml);
            ViewportPlaceholder.Child = viewport;

            LoadViewportParameters();

            // Automatic viewport finding is turned off and the parsed viewport is set as the
            // target before refreshing, so the camera values loaded above apply to that viewport.
            Camera.IsAutoViewport3DFindingEnabled = false;
            Camera.TargetViewport3D = viewport;
            Camera.Refresh();
        }

        /// <summary>
        /// Copies the camera values and the st, tt and rt values back onto view; it always returns
        /// true.
        /// </summary>
        public bool Confirm()
        {
            view.CameraHeading = Camera.Heading;
            view.CameraAttitude = Camera.Attitude;
            view.CameraBank = Camera.Bank;
            view.CameraDistance = Camera.Distance;
            view.CameraOffsetX = Camera.Offset.X;
            view.CameraOffsetY = Camera.Offset.Y;
            view.CameraOffsetZ = Camera.Offset.Z;
            view.ViewportScaleX = st.ScaleX;
            view.ViewportScaleY = st.ScaleY;
            view.ViewportX = tt.X;
            view.ViewportY = tt.Y;
            view.ViewportRotationAngle = rt.Angle;

            return true;
        }

        /// <summary>
        /// Returns null for a null or empty name, or for a file that does not exist in the images
        /// directory.
        /// </summary>
        private ImageSource GetImageSource(string fileNameOrNull)
        {
            if (!string.IsNullOrEmpty(fileNameOrNull))
            {
                var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(fileNameOrNull);
                if (file != null && file.Exists)
                {
                    return ImagingUtils.GetBitmapImage(file.FullName, true);
                }
            }

            return null;
        }

        /// <summary>
        /// A checked box makes the foreground half transparent, so what lies beneath it shows
        /// through.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox) sender;
            if (checkBox.IsChecked ?? false)
            {
                ForegroundImage.Opacity = .50;
            }
            else
            {
                ForegroundImage.Opacity = 1;
            }
        }

        /// <summary>
        /// Moves tt by the drag delta only while M is held; otherwise Handled stays false and the
        /// drag is left to other handlers.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.M))
            {
                tt.X += e.HorizontalChange;
                tt.Y += e.VerticalChange;
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
