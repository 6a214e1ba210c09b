/*
 * Lets the user edit the filters of a photo search in the current event, moving values between
 * template parts and the SearchEventPhotosParams held by the view state. OnApplyTemplate finds the
 * named parts and wires the placeholder handlers. OnLoaded fills the lists from the current event,
 * builds the tag and product/frame selector controls and restores the saved values. Confirm reads
 * everything back into the same params object. Text is parsed leniently: empty or unparsable input
 * becomes a default, not an error, so Confirm returns true. The group, photographer and tag
 * sections collapse when the event does not support them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// OnLoaded copies the view state's SearchEventPhotosParams into the controls and Confirm
    /// copies the controls back, so each load shows whatever the last Confirm stored.
    /// </summary>
    public class SearchEventPhotosParamsView : OrderViewBase, IConfirmable
    {
        static SearchEventPhotosParamsView()
        {
            // Makes the control use the style keyed on its own type, so its template with the
            // PART_ elements comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof( SearchEventPhotosParamsView ), new FrameworkPropertyMetadata( typeof( SearchEventPhotosParamsView ) ) );
        }

        public SearchEventPhotosParamsView( ViewNavigator<OrderViewState> viewNavigator )
            : base( viewNavigator )
        {
        }

        /// <summary>
        /// Collapsed while there is no view state yet, or when the event has no groups; the
        /// photographer and tag properties below follow the same pattern with their own event
        /// flags.
        /// </summary>
        public Visibility GroupVisibility
        {
            get
            {
                if (ViewState == null || !ViewState.Event.SupportsGroups)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
        }

        public Visibility PartecipationsVisibility
        {
            get
            {
                if (ViewState == null || !ViewState.Event.SupportsEventPhotographers)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }       
        }

        public Visibility TagsVisibility
        {
            get
            {
                if (ViewState == null || !ViewState.Event.SupportsEventTags)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
        }
        
        /// <summary>
        /// Writes into the existing params object in place. A part missing from the template, or a
        /// selector control that OnLoaded did not build, is skipped and keeps its old value. No
        /// input is rejected.
        /// </summary>
        public bool Confirm()
        {
            SearchEventPhotosParams searchEventPhotosParams = ViewState.SearchEventPhotosParams;

            if (groupTextBox != null)
            {
                searchEventPhotosParams.Group = groupTextBox.Text;
            }

            if (numbersTextBox != null)
            {
                searchEventPhotosParams.Numbers = numbersTextBox.Text;
            }

            if (photoAcquisitionsListView != null)
            {
                // The cast works because OnLoaded filled ItemsSource with EventPhotoAcquisition
                // objects, so the selected items are those objects themselves.
                searchEventPhotosParams.PhotoAcquisitions.ReplaceWithRange(photoAcquisitionsListView.SelectedItems.Cast<EventPhotoAcquisition>());
            }
            
            if (selectEventPhotoTagsControl != null)
            {
                searchEventPhotosParams.Tags.ReplaceWithRange(selectEventPhotoTagsControl.GetSelectedTags());
            }

            if (selectProductsAndFramesControl != null)
            {
                searchEventPhotosParams.Products.ReplaceWithRange(selectProductsAndFramesControl.GetSelectedProducts());
                searchEventPhotosParams.Frames.ReplaceWithRange(selectProductsAndFramesControl.GetSelectedFrames());
            }

            if (partecipationsListBox != null)
            {
                searchEventPhotosParams.Partecipations.ReplaceWithRange(partecipationsListBox.SelectedItems.Cast<EventPartecipation>());
            }

            // An empty or non-numeric count falls back to 0, the value OnLoaded shows as an empty
            // box; "abc" and "" both give 0, "25" gives 25.
            searchEventPhotosParams.MoreRecentPhotosCount = ParseInt32(moreRecentPhotosCountTextBox.Text, 0);
            // Likewise an empty or unparsable time span becomes zero, no time limit.
            searchEventPhotosParams.MoreRecentPhotosInterval = ParseTimeSpan(moreRecentPhotosTimeSpanTextBox.Text) ?? TimeSpan.Zero;

            // Dates are parsed with the current culture, matching the ToString used in OnLoaded;
            // text that does not parse becomes null, so no lower or upper date is stored.
            searchEventPhotosParams.TakenFrom = ParseDateTimeOrNull(takenFromTextBox.Text);
            searchEventPhotosParams.TakenTo = ParseDateTimeOrNull(takenToTextBox.Text);
            // Selectors are stored by position, so -1 (nothing selected) is saved as is, and the
            // item order in the template decides what each index means.
            searchEventPhotosParams.VisibleIndex = visiblePhotosSelector.SelectedIndex;
            searchEventPhotosParams.ExaminedIndex = examinedPhotosSelector.SelectedIndex;
            searchEventPhotosParams.CorrectedIndex = correctedPhotosSelector.SelectedIndex;
            searchEventPhotosParams.OriginalPhotoOrientationIndex = originalPhotosOrientationSelector.SelectedIndex;
            searchEventPhotosParams.ModifiedPhotoOrientationIndex = modifiedPhotosOrientationSelector.SelectedIndex;

            return true;
        }

        /// <summary>
        /// Parts are fetched with as, so a missing or differently typed part gives null. Only some
        /// fields are null-checked later; the count, date and time span boxes and the five
        /// selectors are used directly and must exist in the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            groupTextBox = GetTemplateChild( "PART_GroupTextBox" ) as TextBox;
            numbersTextBox = GetTemplateChild( "PART_NumbersTextBox" ) as TextBox;
            photoAcquisitionsListView = GetTemplateChild( "PART_PhotoAcquisitionsListView" ) as ListView;
            tagsContainer = GetTemplateChild( "PART_TagsContainer" ) as ContentControl;
            productsAndFramesContainer = GetTemplateChild( "PART_ProductsAndFramesContainer" ) as ContentControl;
            partecipationsListBox = GetTemplateChild( "PART_PartecipationsListBox" ) as ListBox;
            takenFromTextBox = GetTemplateChild( "PART_TakenFromTextBox" ) as TextBox;
            takenToTextBox = GetTemplateChild( "PART_TakenToTextBox" ) as TextBox;
            moreRecentPhotosCountTextBox = GetTemplateChild( "PART_MoreRecentPhotosCountTextBox" ) as TextBox;
            moreRecentPhotosTimeSpanTextBox = GetTemplateChild( "PART_MoreRecentPhotosTimeSpanTextBox" ) as TextBox;
            visiblePhotosSelector = GetTemplateChild( "PART_VisiblePhotosSelector" ) as Selector;
            correctedPhotosSelector = GetTemplateChild( "PART_CorrectedPhotosSelector" ) as Selector;
            examinedPhotosSelector = GetTemplateChild( "PART_ExaminedPhotosSelector" ) as Selector;
            originalPhotosOrientationSelector = GetTemplateChild( "PART_OriginalPhotosOrientationSelector" ) as Selector;
            modifiedPhotosOrientationSelector = GetTemplateChild( "PART_ModifiedPhotosOrientationSelector" ) as Selector;

            #region Gestione del Placeholder del campo "DateTime"

            // The Tag holds the text the placeholder handlers put into an empty box on focus:
            // "00:00:00" here, and today at midnight in current-culture format for the two date
            // boxes.
            moreRecentPhotosTimeSpanTextBox.Tag = TimeSpan.Zero.ToString();
            moreRecentPhotosTimeSpanTextBox.GotFocus += WhenTagValueTextBoxGotFocus;
            moreRecentPhotosTimeSpanTextBox.LostFocus += WhenTagValueTextBoxLostFocus;

            takenFromTextBox.Tag = DateTime.Today.ToString();
            takenFromTextBox.GotFocus += WhenTagValueTextBoxGotFocus;
            takenFromTextBox.LostFocus += WhenTagValueTextBoxLostFocus;

            takenToTextBox.Tag = DateTime.Today.ToString();
            takenToTextBox.GotFocus += WhenTagValueTextBoxGotFocus;
            takenToTextBox.LostFocus += WhenTagValueTextBoxLostFocus;

            #endregion

        }

        /// <summary>
        /// Puts the caret in the first visible text field: the group box when the event supports
        /// groups, otherwise the numbers box.
        /// </summary>
        public override void OnFocused()
        {
            base.OnFocused();

            if (GroupVisibility == Visibility.Visible)
            {
                if (groupTextBox != null)
                {
                    groupTextBox.Focus();
                }
            }
            else
            {
                if (numbersTextBox != null)
                {
                    numbersTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Rebuilds the view from the current event and the saved params on each load, creating the
        /// new tag and product/frame selectors that Confirm later reads.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The current event is looked up through the view state's unit of work and supplies
            // the acquisition, tag and photographer lists.
            Event currentEvent = DomainHelper.GetCurrentEvent(ViewState.UnitOfWork);
            OrderViewState viewState = ViewState;
            SearchEventPhotosParams searchEventPhotosParams = viewState.SearchEventPhotosParams;

            if (groupTextBox != null)
            {
                groupTextBox.Text = searchEventPhotosParams.Group;
            }

            if (numbersTextBox != null)
            {
                numbersTextBox.Text = searchEventPhotosParams.Numbers;
            }

            if (photoAcquisitionsListView != null)
            {
                // Newest acquisitions come first. The list is materialised before the saved
                // selection is applied, so the selection can be matched against its items.
                photoAcquisitionsListView.ItemsSource = currentEvent.PhotoAcquisitions.OrderByDescending(x => x.CreatedOn).ToList();
                photoAcquisitionsListView.SelectedItems.ReplaceWithRange(searchEventPhotosParams.PhotoAcquisitions);
            }

            if (tagsContainer != null)
            {
                selectEventPhotoTagsControl = new SelectEventPhotoTagsControl(ViewState.UnitOfWork, currentEvent, false);
                selectEventPhotoTagsControl.SetTags(searchEventPhotosParams.Tags);

                tagsContainer.Content = selectEventPhotoTagsControl;
            }

            if (productsAndFramesContainer != null)
            {
                ICollection<Product> allProducts = DomainHelper.GetAllProducts(ViewState.UnitOfWork);
                
                // Every product is offered here, not only those tied to the event.
                selectProductsAndFramesControl = new SelectProductsAndFramesControl(ViewState.UnitOfWork, allProducts, true);
                productsAndFramesContainer.Content = selectProductsAndFramesControl;

                selectProductsAndFramesControl.SetSelectedProducts(searchEventPhotosParams.Products);
                selectProductsAndFramesControl.SetSelectedFrames(searchEventPhotosParams.Frames);
            }

            if (partecipationsListBox != null)
            {
                partecipationsListBox.ItemsSource = currentEvent.Partecipations.ToList();
                partecipationsListBox.DisplayMemberPath = "PhotographerName";

                partecipationsListBox.SelectedItems.ReplaceWithRange(searchEventPhotosParams.Partecipations);
            }

            // A zero count or a zero interval leaves its box empty, so the placeholder can offer
            // its Tag text on focus; Confirm turns empty back into zero.
            if (searchEventPhotosParams.MoreRecentPhotosCount > 0)
            {
                moreRecentPhotosCountTextBox.Text = searchEventPhotosParams.MoreRecentPhotosCount.ToString();
            }

            if (searchEventPhotosParams.MoreRecentPhotosInterval > TimeSpan.Zero)
            {
                moreRecentPhotosTimeSpanTextBox.Text = searchEventPhotosParams.MoreRecentPhotosInterval.ToString();
            }

            // Dates are written in the current culture's default format, which ParseDateTimeOrNull
            // reads back.
            if (searchEventPhotosParams.TakenFrom.HasValue)
            {
                takenFromTextBox.Text = searchEventPhotosParams.TakenFrom.Value.ToString();
            }

            if (searchEventPhotosParams.TakenTo.HasValue)
            {
                takenToTextBox.Text = searchEventPhotosParams.TakenTo.Value.ToString();
            }

            visiblePhotosSelector.SelectedIndex = searchEventPhotosParams.VisibleIndex;
            correctedPhotosSelector.SelectedIndex = searchEventPhotosParams.CorrectedIndex;
            examinedPhotosSelector.SelectedIndex = searchEventPhotosParams.ExaminedIndex; 
            originalPhotosOrientationSelector.SelectedIndex = searchEventPhotosParams.OriginalPhotoOrientationIndex;
            modifiedPhotosOrientationSelector.SelectedIndex = searchEventPhotosParams.ModifiedPhotoOrientationIndex;
        }

        /// <summary>
        /// Returns null for null, empty or unparsable text, using the current culture's date rules;
        /// a time-only entry such as "10:30" parses to today at that time.
        /// </summary>
        private DateTime? ParseDateTimeOrNull(string str)
        {
            if ( !string.IsNullOrEmpty( str ) )
            {
                DateTime dateTime;
                if ( DateTime.TryParse( str, out dateTime ) )
                {
                    return dateTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed number, or the value passed as str when the text is null, empty,
        /// non-numeric or outside the Int32 range; "3000000000" therefore yields the fallback.
        /// </summary>
        private int ParseInt32(string text, int str)
        {
            if ( !string.IsNullOrEmpty( text ) )
            {
                int returnValue;
                if ( int.TryParse( text, out returnValue ) )
                {
                    return returnValue;
                }
            }

            return str;
        }

        /// <summary>
        /// Uses TimeSpan.TryParse, so "1:30:00" gives 90 minutes and "2" gives two days; null,
        /// empty or invalid text gives null.
        /// </summary>
        private TimeSpan? ParseTimeSpan(string str)
        {
            if ( !string.IsNullOrEmpty( str ) )
            {
                TimeSpan timeSpan;
                if ( TimeSpan.TryParse( str, out timeSpan ) )
                {
                    return timeSpan;
                }
            }

            return null;
        }

        /// <summary>
        /// Template parts found in OnApplyTemplate, except the two Select controls, which OnLoaded
        /// creates and places in their containers.
        /// </summary>
        private Selector correctedPhotosSelector;
        private Selector examinedPhotosSelector;
        private TextBox groupTextBox;
        private Selector modifiedPhotosOrientationSelector;
        private TextBox moreRecentPhotosCountTextBox;
        private TextBox moreRecentPhotosTimeSpanTextBox;
        private TextBox numbersTextBox;
        private Selector originalPhotosOrientationSelector;
        private ListBox partecipationsListBox;
        private ListView photoAcquisitionsListView;
        private ContentControl productsAndFramesContainer;
        private SelectEventPhotoTagsControl selectEventPhotoTagsControl;
        private SelectProductsAndFramesControl selectProductsAndFramesControl;
        private ContentControl tagsContainer;
        private TextBox takenFromTextBox;
        private TextBox takenToTextBox;
        private Selector visiblePhotosSelector;

        #region TextBox Placeholder

        /// <summary>
        /// When an empty box gains focus, shows the Tag text as a suggestion ready to edit; a box
        /// that already has text is left alone.
        /// </summary>
        private void WhenTagValueTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if ((textBox.Tag != null) && (string.IsNullOrEmpty(textBox.Text)))
            {
                textBox.Text = textBox.Tag.ToString();
            }
        }

        /// <summary>
        /// On leaving a box, clears it if its text still equals the Tag, so Confirm does not read
        /// an untouched suggestion as a real value. Any text equal to the Tag is cleared, whether
        /// it came from the suggestion or was typed.
        /// </summary>
        private void WhenTagValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if ((textBox.Tag != null) && (textBox.Tag.ToString().Equals(textBox.Text)))
            {
                textBox.Text = string.Empty;
            }
        }

        #endregion

    }
}
