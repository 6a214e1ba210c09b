namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Imaging;
    using ValnoRa.ZenmeNix.Flexy;

    /// <summary>
    /// Places an image in its crop box: zoom and move change NewScale and the offsets (in percent
    /// of the crop box); the image's commands are handed back unchanged.
    /// </summary>
    public partial class EditImageProcessView : UserControl, IConfirmable
    {
        private readonly List<ImageCommand> commands;

        public EditImageProcessView(BitmapSource imageSource, Size cropSize, double xOffsetInPerc, double yOffsetInPerc, double scale,
                                    FlexyImageStretchMode stretchMode, ImageCommand[] commands)
        {
            InitializeComponent();
            this.commands = commands.ToList();
            PreviewImage.Source = imageSource;
            PreviewImage.Stretch = stretchMode == FlexyImageStretchMode.Uniform ? Stretch.Uniform : Stretch.UniformToFill;
            // The box keeps the crop's proportions.
            CropBorder.Width = 400;
            CropBorder.Height = cropSize.Width > 0 ? 400 * cropSize.Height / cropSize.Width : 400;
            NewXOffsetInPerc = xOffsetInPerc;
            NewYOffsetInPerc = yOffsetInPerc;
            NewScale = scale > 0 ? scale : 1;
            UpdatePreview();
        }

        public double NewScale { get; private set; }

        public double NewXOffsetInPerc { get; private set; }

        public double NewYOffsetInPerc { get; private set; }

        public bool Confirm()
        {
            return true;
        }

        public List<ImageCommand> GetCommands()
        {
            return commands;
        }

        private void UpdatePreview()
        {
            ScaleTransform.ScaleX = ScaleTransform.ScaleY = NewScale;
            TranslateTransform.X = CropBorder.Width * NewXOffsetInPerc / 100;
            TranslateTransform.Y = CropBorder.Height * NewYOffsetInPerc / 100;
        }

        private void WhenMoveClick(object sender, RoutedEventArgs e)
        {
            // Each step moves the image by 5% of the box; Tag holds the direction as "x,y".
            string[] direction = ((string)((Button)sender).Tag).Split(',');
            NewXOffsetInPerc += 5 * int.Parse(direction[0]);
            NewYOffsetInPerc += 5 * int.Parse(direction[1]);
            UpdatePreview();
        }

        private void WhenZoomInClick(object sender, RoutedEventArgs e)
        {
            NewScale *= 1.1;
            UpdatePreview();
        }

        private void WhenZoomOutClick(object sender, RoutedEventArgs e)
        {
            NewScale /= 1.1;
            UpdatePreview();
        }
    }
}
