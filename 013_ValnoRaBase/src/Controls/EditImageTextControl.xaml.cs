namespace ValnoRa.Base.Controls
{
    #region [  Namespace(s)                                                   ]=

    using ValnoRa.Base.Imaging;

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading;
    using System.Xml;

    using System.Xml.Linq;
    using ValnoRa.Base.Utils;
    using System.Windows.Markup;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// Interaction logic for EditImageTextControl.xaml
    /// </summary>
    public partial class EditImageTextControl : UserControl
    {
        #region [  Constructor(s)                                               ]=

        /// <summary>
        /// Initializes a new instance of the <see cref="EditImageTextControl"/> class.
        /// </summary>
        public EditImageTextControl()
        {
            InitializeComponent();
        }


        #endregion

        #region [  Behaviors(s)                                                 ]=

        /// <summary>
        /// Gets the loaded image.
        /// </summary>
        /// <value>The loaded image.</value>
        public IEditableImage LoadedImage
        {
            get
            {
                return image;
            }
        }


        /// <summary>
        /// Adds the specified control.
        /// </summary>
        /// <param name="control">The control.</param>
        public void Add(ImageTextControl control)
        {
            canvas.Children.Add(control);
            // The starting height is a third of the shorter side of the surface, so a new caption
            // fits on both portrait and landscape pictures.
            if (ActualHeight < ActualWidth)
            {
                control.Height = ActualHeight / 3.0D;
            }
            else
            {
                control.Height = ActualWidth / 3.0D;
            }

            // Text is measured at size 20, and its width grows in proportion to its height. maxH
            // is the height at which the caption would be half the surface width. For example, if
            // the text measures 100 wide and 27 high at size 20 on a 600-wide surface, maxH is 27
            // * (300 / 100) = 81.
            var txt = new FormattedText(control.Text, Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), 20, Brushes.Black);
            var maxH = txt.Height * ((ActualWidth / 2.0D) / txt.Width);
            control.Height = Math.Min(control.Height, maxH);
            control.ShrinkWidth();

            // Centre the caption using the width set by ShrinkWidth, so the order of these steps
            // matters.
            Canvas.SetLeft(control, ActualWidth / 2.0D - control.Width / 2.0D);
            Canvas.SetTop(control, ActualHeight / 2.0D - control.Height / 2.0D);

            Select(control);
        }


        /// <summary>
        /// Determines whether the texts are changed.
        /// </summary>
        /// <param name="texts">The texts.</param>
        /// <returns><c>true</c> if the texts are changed; otherwise, <c>false</c>.</returns>
        public bool IsTextsChanged(string texts)
        {
            // The comparison ignores case, so an edit that only changes letter case is reported as
            // unchanged.
            return !string.Equals(texts, GetTexts(), StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Loads the texts.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="widthRefValue">The width ref value.</param>
        /// <param name="heightRefValue">Height of the ref value.</param>
        public void LoadTexts(IEditableImage image, double widthRefValue, double heightRefValue)
        {
            this.image = image;

            var xml = image.Texts;
            // The canvas is cleared first, so captions of a previously loaded image never carry
            // over, even when the new image has no saved XML. Malformed XML leaves an empty
            // surface and throws.
            canvas.Children.Clear();
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            var doc = XElement.Parse(xml);

            var imgW = XmlConvert.ToDouble(doc.GetAttributeValueOrDefault("Width", "0"));
            var imgH = XmlConvert.ToDouble(doc.GetAttributeValueOrDefault("Height", "0"));
            // If the saved size is missing or zero, nothing is loaded and the surface is left
            // empty. The width check also keeps the division below from reaching zero.
            if (imgW > 0 && imgH > 0)
            {
                // Descendants returns every nested element, so each one becomes a caption,
                // whatever its name.
                foreach (var child in doc.Descendants())
                {
                    var left = XmlConvert.ToDouble(child.GetAttributeValueOrDefault("X", "0"));
                    var top = XmlConvert.ToDouble(child.GetAttributeValueOrDefault("Y", "0"));
                    var height = XmlConvert.ToDouble(child.GetAttributeValueOrDefault("Height", "0"));

                    var text = new ImageTextControl
                    {
                        Height = height * widthRefValue / imgW,
                        Angle = XmlConvert.ToDouble(child.GetAttributeValueOrDefault("Angle", "0")),
                        Text = child.GetAttributeValueOrDefault("Text", string.Empty),
                        Foreground = (Brush)new BrushConverter().ConvertFromInvariantString(child.GetAttributeValueOrDefault("Foreground", "Black")),
                        FontFamily = FontHelper.GetFontFamily(child.GetAttributeValueOrDefault("FontFamily", "Arial")),
                        FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(child.GetAttributeValueOrDefault("FontWeight", "Normal")),
                        FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(child.GetAttributeValueOrDefault("FontStyle", "Normal")),
                        TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), child.GetAttributeValueOrDefault("TextAlignment", "Left"))
                    };

                    // A caption with zero height gets no position, so its canvas Left and Top stay
                    // unset.
                    if (height != 0)
                    {
                        Canvas.SetLeft(text, left * widthRefValue / imgW);
                        Canvas.SetTop(text, top * widthRefValue / imgW);
                    }

                    canvas.Children.Add(text);
                }
            }
        }


        /// <summary>
        /// Saves to texts.
        /// </summary>
        public void SaveToTexts()
        {
            image.Texts = GetTexts();
            // Texts is set before the order line is updated, so the update sees the new layout.
            image.UpdateOrderLineImage();
        }


        /// <summary>
        /// Selects the specified control.
        /// </summary>
        /// <param name="control">The control.</param>
        public void Select(ImageTextControl control)
        {
            // Unselecting first keeps at most one ResizingAdorner on the surface.
            Unselect();
            selectedElement = control;
            adornerLayer = AdornerLayer.GetAdornerLayer(selectedElement);
            adornerLayer.Add(new ResizingAdorner(selectedElement));
            // Set last, so Unselect only acts once an adorner has been added.
            isSelected = true;
        }


        /// <summary>
        /// Unselects this instance.
        /// </summary>
        public void Unselect()
        {
            if (isSelected)
            {
                isSelected = false;
                if (null != selectedElement)
                {
                    // The adorner is removed only while the element is still on the canvas.
                    // Removing it assumes this control added exactly one adorner, the one at index
                    // 0.
                    if (canvas.Children.Contains(selectedElement))
                    {
                        adornerLayer.Remove(adornerLayer.GetAdorners(selectedElement)[0]);
                    }

                    selectedElement = null;
                }
            }
        }

        /// <summary>
        /// Gets the selected element.
        /// </summary>
        /// <returns></returns>
        public ImageTextControl GetSelectedElement()
        {
            return selectedElement as ImageTextControl;
        }
        #endregion

        #region [  Private method(s)                                            ]=

        /// <summary>
        /// Gets the texts.
        /// </summary>
        /// <returns></returns>
        private string GetTexts()
        {
            if (canvas.Children.Count > 0)
            {
                var root = new XElement("Texts");
                // The current surface size is stored so that LoadTexts can rescale positions to
                // another surface size.
                root.Add(new XAttribute("Width", ActualWidth));
                root.Add(new XAttribute("Height", ActualHeight));

                // The cast assumes the canvas holds only ImageTextControl children. Any other
                // element throws InvalidCastException here.
                foreach (ImageTextControl textControl in canvas.Children)
                {
                    var xml = new XElement("Text");
                    var foreground = new BrushConverter().ConvertToInvariantString(textControl.Foreground);
                    var fontWeight = new FontWeightConverter().ConvertToInvariantString(textControl.FontWeight);
                    var fontStyle = new FontStyleConverter().ConvertToInvariantString(textControl.FontStyle);
                    var textAlignment = textControl.TextAlignment.ToString();

                    xml.Add(new XAttribute("Text", textControl.Text));
                    xml.Add(new XAttribute("X", XmlConvert.ToString(Canvas.GetLeft(textControl))));
                    xml.Add(new XAttribute("Y", XmlConvert.ToString(Canvas.GetTop(textControl))));
                    xml.Add(new XAttribute("Foreground", foreground));
                    xml.Add(new XAttribute("FontWeight", fontWeight));
                    xml.Add(new XAttribute("FontStyle", fontStyle));
                    xml.Add(new XAttribute("Height", XmlConvert.ToString(textControl.Height)));
                    xml.Add(new XAttribute("Angle", XmlConvert.ToString(textControl.Angle)));
                    xml.Add(new XAttribute("TextAlignment", textAlignment));

                    if (null != textControl.FontFamily)
                    {
                        // Only the first family name is stored, and LoadTexts resolves it again
                        // through FontHelper.
                        xml.Add(new XAttribute("FontFamily", textControl.FontFamily.FamilyNames.First().Value));
                    }

                    root.Add(xml);
                }

                return root.ToString();
            }

            // An empty canvas gives an empty string, which LoadTexts treats as "no texts".
            return string.Empty;
        }


        /// <summary>
        /// Stops the dragging.
        /// </summary>
        private void StopDragging()
        {
            if (isDown)
            {
                isDown = false;
                isDragging = false;
            }
        }


        /// <summary>
        /// Handles the MouseMove event of the WhenCanvasMouseMove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void WhenCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (isDown)
            {
                // if we've gone beyond the height/width of a mouse cursor from the starting
                // position, start the drag operation. 
                // Store some values to indicate that a drag operation is taking place, and 
                // change the mouse cursor.
                if (!isDragging)
                {
                    Point position = e.GetPosition(canvas);
                    // Movement smaller than the system drag distance is treated as a click, so a
                    // plain click never nudges the caption.
                    if (Math.Abs(position.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    (Math.Abs(e.GetPosition(canvas).Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        isDragging = true;
                    }
                }
                if (isDragging)
                {
                    // drag the selected element.
                    Point position = Mouse.GetPosition(canvas);
                    // Subtracting the grab offset keeps the point under the cursor fixed on the
                    // caption instead of snapping its corner to the cursor.
                    double top = position.Y - (startPoint.Y - originalTop);
                    double left = position.X - (startPoint.X - originalLeft);

                    Canvas.SetTop(selectedElement, top);
                    Canvas.SetLeft(selectedElement, left);
                }
            }
        }
        #endregion

     
      

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the WhenCanvasPreviewMouseLeftButtonDown control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void WhenCanvasPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Unselect();

            // Using Source means clicks on empty canvas only clear the selection and start no
            // drag.
            var orginalSource = e.Source as ImageTextControl;

            // Perform only if the ImageTextControl was clicked.
            if (null != orginalSource)
            {
                // This flag indicates that the mouse button has been depressed 
                // and that the click operation began on the canvas.
                isDown = true;

                // Record the starting point which is used later for the drag calculations.
                startPoint = e.GetPosition(this);
                // Select runs before the original position is read, because that read uses
                // selectedElement.
                Select(orginalSource);

                // Fetch the location of the selected element.
                originalLeft = Canvas.GetLeft(selectedElement);
                originalTop = Canvas.GetTop(selectedElement);

                // Marking the event handled stops the caption from getting the press itself during
                // the drag.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the control ends a drag, so a button released outside it doesn't leave the
            // caption following the mouse later.
            StopDragging();
        }


        /// <summary>
        /// Called when [mouse left button up].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            StopDragging();
            // Every left button release writes the layout back to the image, whether or not
            // anything moved.
            SaveToTexts();
        }

        private AdornerLayer adornerLayer;
        private IEditableImage image;
        private bool isDown;
        private bool isDragging;
        private bool isSelected;
        private double originalLeft;
        private double originalTop;
        private FrameworkElement selectedElement;
        private Point startPoint;
    }
}
