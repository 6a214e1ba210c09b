/*
 * Shows a list of product frames and preselects a given frame when it is in the list. List
 * selection changes are forwarded as SelectionChanged, so callers can then read
 * SelectedProductFrame.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SelectProductFrameControl : UserControl
    {
        public SelectProductFrameControl()
        {
            InitializeComponent();
        }

        public void Load(ICollection<ProductFrame> frames, ProductFrame currentFrame, bool selectFirst)
        {
            FramesListBox.ItemsSource = frames;
            // A frame absent from the collection leaves the list without a selection.
            FramesListBox.SelectedItem = frames.Contains(currentFrame) ? currentFrame : null;

            if (FramesListBox.SelectedItem == null && frames.Count > 0)
            {
                // Only when selectFirst is set does an unmatched load fall back to the first
                // frame; otherwise the list stays unselected until the user picks one.
                if (selectFirst)
                {
                    FramesListBox.SelectedIndex = 0;
                }
            }
        }

        public void Clear()
        {
            // Unbinding the list leaves no selectable item, so SelectedProductFrame then returns
            // null.
            FramesListBox.ItemsSource = null;
        }

        public event EventHandler SelectionChanged;

        public ProductFrame SelectedProductFrame
        {
            get { return FramesListBox.SelectedItem as ProductFrame; }
        }

        private void OnSelectionChanged()
        {
            DelegateUtils.Invoke(SelectionChanged, this, EventArgs.Empty);
        }

        private void WhenFramesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionChanged();
        }
    }
}
