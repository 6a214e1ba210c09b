/*
 * A drop target that collects dragged Flexy data objects as preview tiles in a templated panel,
 * and lets each tile be dragged out again. Drops and the public Add both end in a private Add,
 * which wraps the data in an item control tagged with its DataInfo. AddOnDrop first skips
 * duplicates for most formats and detaches the object from its source. Pressing a tile starts a
 * drag whose removal callback takes the tile out of this panel, and the help text shows only while
 * the panel holds no tiles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyWorkingAreaControl : FlexyControl
    {
        public static readonly DependencyProperty TextOnEmptyProperty =
            DependencyProperty.Register(
                "TextOnEmpty",
                typeof(string),
                typeof(FlexyWorkingAreaControl),
                new PropertyMetadata(""));

        /// <summary>
        /// Both are template parts, assigned in OnApplyTemplate.
        /// </summary>
        private TextBlock helpElement;
        private Panel panel;

        public FlexyWorkingAreaControl()
        {
            DefaultStyleKey = typeof(FlexyWorkingAreaControl);
            AllowDrop = true;
        }

        public string TextOnEmpty
        {
            get { return (string)GetValue(TextOnEmptyProperty); }
            set { SetValue(TextOnEmptyProperty, value); }
        }

        public override bool AcceptDrag(DropData data)
        {
            // Only FlexyDataObject payloads are accepted; the format is checked later.
            return data.Data is FlexyDataObject;
        }

        public override bool DoDrop(DropData data)
        {
            if (data == null || data.Data == null || !(data.Data is FlexyDataObject))
            {
                return false;
            }

            FlexyDataObject flexyDataObject = data.Data as FlexyDataObject;
            // Duplicate checking applies to every format except "fImage" and "fText", so those two
            // can be added repeatedly.
            bool onlyIfNotExists = flexyDataObject.Format != "fImage" && flexyDataObject.Format != "fText" && flexyDataObject.Format != "fImage";

            AddOnDrop(onlyIfNotExists, flexyDataObject.Format, flexyDataObject);

            return true;
        }

        /// <summary>
        /// The control is made visible and added under the format "fControl", without duplicate or
        /// source checks.
        /// </summary>
        public void Add(FlexyPageItemControl el)
        {
            el.Visibility = Visibility.Visible;

            FlexyDataObject flexyDataObject = el.GetFlexyDataObjectControl();
                    
            Add(flexyDataObject, "fControl");
        }

        public void AddOnDrop(bool onlyIfNotExists, string format, FlexyDataObject flexyDataObject)
        {
            if (onlyIfNotExists)
            {
                // A tile counts as a duplicate when its Tag equals the incoming DataInfo.
                foreach (FlexyWorkingAreaItemControl item in panel.Children.OfType<FlexyWorkingAreaItemControl>())
                {
                    FlexyDataObjectInfo itemdataInfo = item.Tag as FlexyDataObjectInfo;
                    if (Equals(flexyDataObject.DataInfo, itemdataInfo))
                    {
                        return;
                    }
                }
            }
            
            if (flexyDataObject.Control != null)
            {
                FrameworkElement parent = flexyDataObject.Parent;

                // A drag that started in this area and is dropped back on it changes nothing.
                if (parent == this)
                {
                    return;
                }

                // Detaches the object from where it was dragged, so it moves rather than copies.
                if (flexyDataObject.RemoveFromSource != null)
                {
                    flexyDataObject.RemoveFromSource();
                }
            }

            Add(flexyDataObject, format);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply PART_Panel, PART_HelpText and PART_Scroll, because all
            // three are dereferenced here.
            panel = (Panel)GetTemplateChild("PART_Panel");
            helpElement = GetTemplateChild("PART_HelpText") as TextBlock;

            helpElement.Text = TextOnEmpty;

            ScrollViewer scroll = GetTemplateChild("PART_Scroll") as ScrollViewer;

            // Registered with handledEventsToo, so left-button events already handled inside the
            // scroll viewer are marked unhandled again and continue to bubble.
            scroll.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((sender, e) =>
            {
                e.Handled = false;
            }), true);

            scroll.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) =>
            {
                e.Handled = false;
            }), true);
        }

        private void Add(FlexyDataObject flexyDataObject, string format)
        {
            // The Tag holds the DataInfo that duplicate checks and later drags read back.
            FlexyWorkingAreaItemControl child = new FlexyWorkingAreaItemControl
            {
                Format = format,
                Tag = flexyDataObject.DataInfo
            };

            if (flexyDataObject.WorkingAreaItemPreviewControl != null)
            {
                child.Content = flexyDataObject.WorkingAreaItemPreviewControl;
                // A preview control gets a fixed height of 50.
                child.Height = 50;
            }
            else
            {
                BitmapSource bitmap = flexyDataObject.Thumbnail;

                FrameworkElement img = new Image
                {
                    Source = bitmap,
                    Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                child.Content = img;
                child.Height = 100;
                // The thumbnail tile is 100 high with its width scaled to the bitmap's aspect
                // ratio; a 400×200 pixel bitmap gives a width of 200.
                child.Width = bitmap.PixelWidth * child.Height / bitmap.PixelHeight;
            }

            child.MouseLeftButtonDown += WhenMouseLeftButtonDown;

            // Until the template supplies the panel, the new tile is not placed anywhere.
            if (panel != null)
            {
                panel.Children.Add(child);

                UpdateHelpElement();
            }
        }

        private void WhenMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
            {
                return;
            }

            // Finds the tile that contains the pressed element, which may be a child of its
            // content.
            FlexyWorkingAreaItemControl item = (e.OriginalSource as DependencyObject).FindAncestor<FlexyWorkingAreaItemControl>();
            FlexyDataObjectInfo dataInfo = item.Tag as FlexyDataObjectInfo;

            FlexyDataObject flexyDataObject = new FlexyDataObject
            {
                Format = item.Format,
                Control = item,
                Parent = this,
                RemoveFromSource = () =>
                                       {
                                           if (panel != null)
                                           {
                                               panel.Children.Remove(item);
                                               UpdateHelpElement();
                                           }
                                       },
                DataInfo = dataInfo
            };

            DropManager.DoDragDrop(flexyDataObject);
        }

        private void UpdateHelpElement()
        {
            // The help text is visible only while the panel holds no tiles.
            if (panel.Children.OfType<FlexyWorkingAreaItemControl>().Count() == 0)
            {
                helpElement.Visibility = Visibility.Visible;
            }
            else
            {
                helpElement.Visibility = Visibility.Collapsed;
            }
        }
    }
}
