/*
 * Shows the bio-check results for the photos of the current order line, one photo at a time, with
 * commands to step between photos, show raw details and edit photos. WhenLoaded builds the shared
 * items list from the navigator's view state and shows the first entry. ShowItem then fills the
 * preview, the per-property results, the warnings and the summary icons. MoveNext and MovePrev
 * move currentItem by its index in items. Confirm and the command handlers rely on items and
 * currentItem having been set by WhenLoaded.
 */
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for BioResultView.xaml
    /// </summary>
    public partial class BioResultView : UserControl, IConfirmable
    {
        /// <summary>
        /// Maps the command names registered in the constructor to their handler methods.
        /// </summary>
        private readonly CommandRegistry registry;

        public BioResultView()
        {
            InitializeComponent();

            this.registry = new CommandRegistry(this);

            this.registry.Register("ShowDetails", this.ShowDetails);

            this.registry.Register("MoveNext", this.MoveNext);
            this.registry.Register("MovePrev", this.MovePrev);

            this.registry.Register("EditPhotos", this.EditPhotos);

            // The photo list is built on Loaded, where WhenLoaded looks up the navigator from this
            // control.
            this.Loaded += this.WhenLoaded;
        }

        #region Aggiornamento View

        /// <summary>
        /// The photo being shown. It is null when the filtered list is empty.
        /// </summary>
        private PhotoItem currentItem;

        /// <summary>
        /// Filtered photos of the current order line. Their order decides what MoveNext and
        /// MovePrev reach.
        /// </summary>
        private List<PhotoItem> items;

        /// <summary>
        /// Allinea questa view dopo l'avvenuto inserimento di un contenuto
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (nav != null)
            {
                var photoLoader = nav.ViewState.PhotoLoader;
                // Keys of the bio-result dictionary are deduplicated, then only selected photos of
                // the current order line are kept.
                this.items = nav.ViewState.BioResult.Keys.Distinct().ToList();
                this.items = this.items.Where(x => x.CurrentOrderLineGuid == nav.ViewState.CurrentOrderLineGuid && x.Selected).ToList();

                //some orders lines (ex business card) it is possibile to order a number of pages, the used flexyImageRefId is OneImageFlexyImageRefId
                //if  we have one of these OneImageFlexyImageRefIds,  we need to show just those 
                List<string> validOneImageFlexyImageRefIds = nav.ViewState.Order.Lines.SelectMany(x => x.Pages).Where(x => x.Quantity > 0).Select(x => x.OneImageFlexyImageRefId).Distinct().ToList();
                // The pages come from every order line, not only the current one. If any page has
                // Quantity above 0, only photos whose FlexyImageRefId is in that set are kept. If
                // none of the photos match, the previous list stays, so the view is not left empty
                // by this filter.
                if (validOneImageFlexyImageRefIds.Count() > 0)
                {
                    var newItems = this.items.Where(x => validOneImageFlexyImageRefIds.Contains(x.FlexyImageRefId)).ToList();
                    if (newItems.Count > 0)
                        this.items = newItems;
                }

                // With exactly one photo there is nothing to step to. With zero photos the buttons
                // stay visible, but both moves do nothing.
                if (this.items.Count == 1)
                {
                    this.PrevButton.Visibility = Visibility.Collapsed;
                    this.NextButton.Visibility = Visibility.Collapsed;
                }

                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    this.EditPhotosButton.Visibility = Visibility.Visible;
                }

                this.currentItem = this.items.FirstOrDefault();

                // An empty list leaves the view with no preview and no results.
                if (this.currentItem == null) return;

                this.ShowItem(this.currentItem);
            }
        }

        #endregion

        #region Gestione eventi

        /// <summary>
        /// Returns false when any photo, not only the shown one, has a failing entry. The user is
        /// then asked to continue, and on acceptance the navigator moves on by itself.
        /// </summary>
        public bool Confirm()
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            bool hasFailures = this.items.Any(x => BioHelper.GetBioResult(x, nav.ViewState).Any(y => !y.Passed));
            if (hasFailures)
            {
                ViewUtils.ShowConfirmation(this, "S_Bio_Continue", () => nav.ActivateNextView(), null);
                return false;
            }

            return true;
        }

        public void EditPhotos()
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            
            // The navigator is fetched before this check, and nothing is done when no photo is
            // shown.
            if (currentItem == null) return;

            // The flag is set on the photo before the task starts. The task places an edit step
            // and then a bio-preparation step after the current view.
            currentItem.AlwaysForceDetectBio = true;
            nav.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId = currentItem.FlexyImageRefId;
            nav.StartTask(new SimpleViewTask(ViewStepPosition.After, new EditCompositionPhotosViewStep(), new PrepareBioViewStep()), false, true);
        }

        private void MoveNext()
        {
            // If currentItem is not in the list, IndexOf gives -1 and the first photo is shown.
            // With 3 photos and the last shown, newIndex is 3, which is not below Count, so
            // nothing moves and there is no wrap-around.
            int newIndex = this.items.IndexOf(this.currentItem) + 1;

            if (this.items.Count > newIndex)
            {
                this.currentItem = this.items[newIndex];
                this.ShowItem(this.currentItem);
            }
        }

        private void MovePrev()
        {
            // From the first photo newIndex is -1, so nothing moves.
            int newIndex = this.items.IndexOf(this.currentItem) - 1;

            if (newIndex >= 0)
            {
                this.currentItem = this.items[newIndex];
                this.ShowItem(this.currentItem);
            }
        }

        private void ShowDetails()
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            BioResult bioResult;
            // No shown photo, or no stored result for it, both lead to the input-file error
            // message.
            if (this.currentItem == null || !nav.ViewState.BioResult.TryGetValue(this.currentItem, out bioResult))
            {
                bioResult = null;
            }
            if (bioResult == null)
            {
                ViewUtils.ShowMessage(
                    this,
                    "S_Bio_InputFileIsWrong",
                    MessageBoxButton.OK,
                    result =>
                    {
                    },
                    null);
                return;
            }

            string message = string.Empty;

            // Holding left Ctrl lists every public property. Otherwise only properties carrying
            // DisplayNameAttribute are listed, and properties with null values are skipped.
            foreach (PropertyInfo property in bioResult.GetType().GetProperties())
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    property.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).FirstOrDefault() != null)
                {
                    object value = property.GetValue(bioResult, null);
                    if (value != null)
                    {
                        string verbosePassed = string.Empty;
                        // A true bool is marked, so a true property X prints as ">>> X: True"; a
                        // false one prints without the prefix.
                        if (property.PropertyType == typeof(bool))
                        {
                            if ((bool)value)
                            {
                                verbosePassed = ">>> ";
                            }
                        }

                        // The raw property name is printed, not the display name from the
                        // attribute.
                        message += verbosePassed + property.Name + ": " + value.ToString() + Environment.NewLine;
                    }
                }
            }
            ViewUtils.ShowMessage(this, message, MessageBoxButton.OK, result => { }, null);
        }

        private void ShowItem(PhotoItem item)
        {
            // The version is raised and a 1000x1000 tiny image is generated before the "Tiny"
            // preview control is requested from the photo.
            item.Version++;
            item.Copy();
            item.ThumbnailSize = new Size(1000, 1000);
            item.GenerateTiny(true);

            this.PreviewImage.Content = item.GetPreviewControl("Tiny", new Size(1000, 1000));

            var nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            var bioResultList = BioHelper.GetBioResult(item, nav.ViewState);

            // Each entry from BioHelper becomes one row of the result list.
            this.BioResultItems.ItemsSource = bioResultList;

            List<string> warnsError = new List<string>();

            foreach (var bioResult in bioResultList)
            {
                // Names of failed or warning properties are collected, then the stored result's
                // warning keys are added as localized strings.
                if (bioResult.PassedResult == BioResultViewModelPassedResult.Failed ||
                    bioResult.PassedResult == BioResultViewModelPassedResult.Warning)
                {
                    warnsError.Add(bioResult.PropertyName);
                }
            }

            BioResult bio;
            if (nav.ViewState.BioResult.TryGetValue(item, out bio))
            {
                warnsError.AddRange(bio.Warnings.Select(x => LocManager.GetString(x)));
            }

            // The warnings panel is shown only when at least one name or warning was collected.
            if (warnsError.Count == 0)
            {
                this.WarningsContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.WarningsContainer.Visibility = Visibility.Visible;
            }

            // Distinct drops a text that appears both as a property name and as a warning.
            this.BioResultWarnings.ItemsSource = warnsError.Distinct().ToList();

            List<string> icons = new List<string>();

            // Any failure shows only Delete.png. Otherwise, any warning shows Checkmark.png and
            // Warning.png, and with neither only Checkmark.png is shown.
            if (bioResultList.Any(x => x.PassedResult == BioResultViewModelPassedResult.Failed))
            {
                icons.Add("Delete.png");
            }
            else if (bioResultList.Any(x => x.PassedResult == BioResultViewModelPassedResult.Warning))
            {
                icons.Add("Checkmark.png");
                icons.Add("Warning.png");
            }
            else
            {
                icons.Add("Checkmark.png");
            }

            // The panel is cleared first so icons from the previously shown photo do not pile up.
            this.GlobalFlags.Children.Clear();

            foreach (var icon in icons)
            {
                Image i = new Image()
                {
                    Source = GetImageHelper.GetImage(icon, false),
                    Height = 50,
                    Width = 50,
                    Margin = new Thickness(2)
                };

                this.GlobalFlags.Children.Add(i);
            }
        }
        #endregion
    }
}
