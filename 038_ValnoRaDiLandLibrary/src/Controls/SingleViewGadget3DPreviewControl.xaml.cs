/*
 * Renders a page element to a temporary image and puts its path into a 3D viewport read from XAML,
 * layered with optional preview, masked foreground and overlay images. GetImageSource gives null
 * for empty names or absent files, so a missing image leaves its slot empty. The viewport must be
 * parsed before the camera is aimed at it.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Elvozo.Cameras;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Controls
{
	/// <summary>
	/// Interaction logic for SingleViewGadget3DPreviewControl.xaml
	/// </summary>
	public partial class SingleViewGadget3DPreviewControl : UserControl
	{
		public SingleViewGadget3DPreviewControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Returns null instead of throwing when the name is null or empty or the file is absent
        /// from the images directory.
        /// </summary>
        private ImageSource GetImageSource(string fileNameOrNull)
        {
            if (!string.IsNullOrEmpty(fileNameOrNull))
            {
                FileInfoEx imgFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(fileNameOrNull);
                if (imgFile != null && imgFile.Exists)
                {
                    return ImagingUtils.GetBitmapImage(imgFile.FullName, true);
                }
            }

            return null;
        }

        public SingleViewGadget3DPreviewControl(FrameworkElement pageElement, Product3DView view) : this()
        {
            TemporaryContext ctx = new TemporaryContext();

            string imageSimplePath = ctx.GetFile(null).FullName;
            
            // Painting the grid with a VisualBrush of the page element makes the saved file
            // capture the page's current look.
            var grid = new Grid() { Width = pageElement.Width, Height = pageElement.Height, Background = new VisualBrush(pageElement) };

            WindowsUtils.SaveToFile(grid, 100, 100, imageSimplePath, 90);

            ImageSource previewImageSource = GetImageSource(view.PreviewImage);
            ImageSource imagePositionOpacityMaskImageSource = GetImageSource(view.ImagePositionOpacityMask);
            ImageSource overlayImageSource = GetImageSource(view.OverlayImage);

            // With a preview but no mask the preview fills the background; with both, the mask
            // limits where the foreground preview shows; with no preview neither is set.
            if (previewImageSource != null && imagePositionOpacityMaskImageSource == null)
            {
                BackgroundImage.Source = previewImageSource;
            }
            else if (previewImageSource != null && imagePositionOpacityMaskImageSource != null)
            {
                ForegroundImage.Source = previewImageSource;
                ForegroundImage.OpacityMask = new ImageBrush(imagePositionOpacityMaskImageSource);
            }

            OverlayImage.Source = overlayImageSource;

            // This file gets no existence check, so a missing viewport file makes the constructor
            // throw.
            FileInfoEx viewportFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(view.Viewport3DFile);

            string viewportXaml = System.IO.File.ReadAllText(viewportFile.FullName);
            // Every %MYIMAGE% token becomes the path of the image saved above.
            viewportXaml = viewportXaml.Replace("%MYIMAGE%", imageSimplePath);

            // The XAML root must be a Viewport3D or the cast fails.
            var viewport = (Viewport3D)XamlReader.Parse(viewportXaml);

            ViewportPlaceholder.Child = viewport;


            st.ScaleX = view.ViewportScaleX;
            st.ScaleY = view.ViewportScaleY;
            tt.X = view.ViewportX;
            tt.Y = view.ViewportY;
            rt.Angle = view.ViewportRotationAngle;
            
            Camera.Heading = view.CameraHeading;
            Camera.Attitude = view.CameraAttitude;
            Camera.Bank = view.CameraBank;
            // Distance is read as a percentage, and automatic lookup is off so the camera targets
            // the viewport parsed above; Refresh runs once all settings are in place.
            Camera.IsDistancePercent = true;
            Camera.Distance = view.CameraDistance;
            Camera.Offset = new Vector3D(view.CameraOffsetX, view.CameraOffsetY, view.CameraOffsetZ);
            Camera.IsAutoViewport3DFindingEnabled = false;
            Camera.TargetViewport3D = viewport;
            Camera.Refresh();
        }
	}
}
