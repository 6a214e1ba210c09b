/*
 * Drives the photo-editing tab panel for one selected photo: shows or hides correction, text,
 * filter, effect and crop sections from application settings and from the photo's product, and
 * builds fixed-format crop buttons. UpdatePhoto is the main entry: it moves the PropertyChanged
 * subscription from the old photo to the new one, sets section visibility, then rebuilds the crop
 * buttons. WhenLoaded applies a separate settings-only pass on the Loaded event. Both passes write
 * some of the same elements, so whichever runs later sets their final visibility. Each later photo
 * property change only refreshes the crop and do-not-apply-crop panels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Controls;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    public partial class LanrenexChangePhotosTabControl : UserControl
    {
        /// <summary>
        /// Photo currently shown; this control is subscribed to its PropertyChanged until
        /// UpdatePhoto replaces it.
        /// </summary>
        private PhotoItem photo;

        public LanrenexChangePhotosTabControl()
        {
            InitializeComponent();
            Loaded += WhenLoaded;
        }

        public void UpdatePhoto(PhotoItem newPhoto)
        {
            // Unsubscribe first so the previous photo can no longer refresh the crop panels, and
            // no longer keeps a reference to this control through the handler.
            if (photo != null)
            {
                photo.PropertyChanged -= WhenPhotoPropertyChanged;
            }

            photo = newPhoto;

            if (newPhoto != null)
            {
                newPhoto.PropertyChanged += WhenPhotoPropertyChanged;
                UpdateDoNotApplyCropControls();
            }

            // Collapsed when the product's default output channel does not accept color
            // corrections; used below for both the auto and manual correction containers.
            Visibility colorCorrectionsVisibility = Visibility.Visible;
            if (!newPhoto.Product.DefaultOutputProfileChannel.SupportsColorCorrections)
                colorCorrectionsVisibility = Visibility.Collapsed;

            if (DiLandApp.Core.Settings.SupportsAutoCorrections)
            {
                LanrenexMaticAutoContainer.Visibility = colorCorrectionsVisibility;
                // A global switch can still hide the auto container even when the channel allows
                // corrections.
                if (Global.LanrenexEditPhotosAutoVisibility != Visibility.Visible)
                {
                    LanrenexMaticAutoContainer.Visibility = Visibility.Collapsed;
                }
            }

            if (DiLandApp.Core.Settings.SupportsManualCorrections) 
            {
                ColorCorrectionsContainer.Visibility = colorCorrectionsVisibility;
            }

            Boolean ExecTexts = DiLandApp.Core.Settings.SupportsTexts;
            // Texts appear only when both the application setting and the product allow them.
            if (ExecTexts && newPhoto.Product.SupportsTexts)
            {
                TextsContainer.Visibility = Visibility.Visible;
            }
            else
            {
                TextsContainer.Visibility = Visibility.Collapsed;
            }

            // The filters feature chooses between two layouts: Filters and Texts tabs with no
            // Effects tab, or the Effects tab alone.
            if (DiLandApp.Core.Features.SupportsFilters)
            {
                editPhotosFiltersControl.Initialize(newPhoto);
                FiltersTabItem.Visibility = Visibility.Visible;
                EffectsTabItem.Visibility = Visibility.Collapsed;
                TextsTabItem.Visibility = Visibility.Visible;
            }
            else
            {
                FiltersTabItem.Visibility = Visibility.Collapsed;
                EffectsTabItem.Visibility = Visibility.Visible;
                TextsTabItem.Visibility = Visibility.Collapsed;
            }

            UpdateVariableSizes(newPhoto);
        }

        #region Helpful methods

        /// <summary>
        /// Adds a crop button that captures the given photo and size; clicking sets the fixed crop
        /// size and then resets the crop. Size.Empty is passed for the reset button.
        /// </summary>
        private void AddFixedFormatButton(PhotoItem photo, string name, Size fixedSize)
        {
            var btn = new Button()
            {
                Content = name,
                Style = this.FindResource("DialogViewHelperButtonStyle") as Style
            };

            btn.Click += (sender, e) =>
            {
                photo.FixedCropSize = fixedSize;
                photo.ResetCrop();
            };

            VariableSizeButtonsPanel.Children.Add(btn);
        }

        #endregion

        /// <summary>
        /// When a tab that has a Tag is selected, it is focused before ApplicationCommands.New runs
        /// with the Tag text as parameter. Because the target is null, the routed command goes to
        /// the element with keyboard focus, which is why Focus comes first.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var tabItem = (TabItem)e.AddedItems[0];
                if (tabItem.Tag != null)
                {
                    var commandKeyGestureText = tabItem.Tag.ToString();
                    tabItem.Focus();
                    ApplicationCommands.New.Execute(commandKeyGestureText, null); //http://support.microsoft.com/kb/950547
                }
            }
        }

        #region Events handling

        /// <summary>
        /// The grid is visible only when a photo exists and its ApplyCrop is false, and the crop
        /// panel takes the opposite state. Hidden, unlike Collapsed, keeps both elements' layout
        /// space.
        /// </summary>
        private void UpdateDoNotApplyCropControls()
        {
            ApplyCropGrid.Visibility = photo != null && !photo.ApplyCrop ? 
                                        Visibility.Visible : Visibility.Hidden;

            if (ApplyCropGrid.Visibility == Visibility.Visible)
            {
                CropPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                CropPanel.Visibility = Visibility.Visible;
            }
        }

        private void UpdateVariableSizes(PhotoItem photo)
        {
            // The panel is cleared on each call so buttons from an earlier photo do not pile up.
            VariableSizeButtonsPanel.Children.Clear();
            ResetCropButton.Visibility = Visibility.Visible;

            if (photo.Product != null && !photo.Product.IsComposition)
            {
                OutputProfileChannel channel = photo.Product.DefaultOutputProfileChannel;
                // Format buttons are offered only for variable channels whose height is fixed, so
                // each candidate ratio gives exactly one width.
                if (channel.IsVariable && channel.MinHeightInMm == channel.MaxHeightInMm)
                {
                    ResetCropButton.Visibility = Visibility.Hidden;
                    AddFixedFormatButton(photo, LocManager.GetString("S_Lanrenex_reset"), Size.Empty);

                    double height = channel.MinHeightInMm;
                    double minWidth = channel.MinWidthInMm;
                    double maxWidth = channel.MaxWidthInMm;

                    double ratioMin = minWidth / height;
                    double ratioMax = maxWidth / height;

                    // Example: height 100 mm and widths 100 to 150 mm give ratios 1 to 1.5. All
                    // three candidates fit, in sorted order 1, 1.333 and 1.5, giving sizes
                    // 100x100, 133.3x100 and 150x100 with names "10x10", "10x13" and "10x15".
                    double[] ratiosToSearch = { 1, 1.5, 4.0 / 3.0 };
                    HashSet<string> alreadyAdded = new HashSet<string>();

                    foreach (var r in ratiosToSearch.OrderBy(x => x))
                    {
                        double ratio = r;
                        if (ratio >= ratioMin && ratio <= ratioMax)
                        {
                            Size size = new Size(height * ratio, height);
                            // Convert.ToInt32 rounds to the nearest integer, with ties going to
                            // the even number. Two ratios can therefore round to the same name,
                            // and the set keeps only the first one.
                            string name = string.Format("{0}x{1}", Convert.ToInt32(size.Height / 10), Convert.ToInt32(size.Width / 10));
                            if (!alreadyAdded.Contains(name))
                            {
                                alreadyAdded.Add(name);
                                AddFixedFormatButton(photo, name, size);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Settings-only pass on Loaded that hides containers and tabs the application does not
        /// support.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (!DiLandApp.Core.Settings.SupportsAutoCorrections)
            {
                LanrenexMaticAutoContainer.Visibility = Visibility.Collapsed; 
            }

            if (!DiLandApp.Core.Settings.SupportsEffects)
            {
                EffectsTabItem.Visibility = Visibility.Collapsed; 
            }

            if (!DiLandApp.Core.Settings.SupportsRedEyes)
            {
                LanrenexMaticRedEyesContainer.Visibility = Visibility.Collapsed; 
            }

            if (!DiLandApp.Core.Settings.SupportsManualCorrections) 
            {
                ColorCorrectionsTabItem.Visibility = Visibility.Collapsed;
            }

            if (!DiLandApp.Core.Settings.SupportsAutoCorrections &&
                !DiLandApp.Core.Settings.SupportsRedEyes)
            {

                AutoCorrectionsTabItem.Visibility = Visibility.Collapsed;
            }

            if (DiLandApp.Core.Settings.AutoCorrectionMode ==AutoRedEyeCorrectionMode.Disabled)
            {
                LanrenexMaticAutoContainer.Visibility = Visibility.Collapsed;
            }
            if (DiLandApp.Core.Settings.AutoRedEyeCorrectionMode ==AutoRedEyeCorrectionMode.Disabled)
            {
                LanrenexMaticRedEyesContainer.Visibility = Visibility.Collapsed;
            }
            // The auto-corrections tab also disappears when both of its containers end up
            // collapsed. This covers the mode checks above, which the settings check on both flags
            // does not.
            if(LanrenexMaticAutoContainer.Visibility == Visibility.Collapsed 
                && LanrenexMaticRedEyesContainer.Visibility == Visibility.Collapsed)
            {
                AutoCorrectionsTabItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Every property change refreshes the crop panels, whichever property changed.
        /// </summary>
        private void WhenPhotoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateDoNotApplyCropControls();
        }

        #endregion
    }
}
