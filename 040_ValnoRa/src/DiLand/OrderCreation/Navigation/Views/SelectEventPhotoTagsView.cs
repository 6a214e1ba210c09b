/*
 * Makes the user pick at least one tag of the view state's event and copies the chosen tags into
 * ImportEventPhotosParams.Tags on confirm. The tag selector is created in OnLoaded inside the
 * PART_Container that OnApplyTemplate finds, and Confirm reads from it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SelectEventPhotoTagsView : OrderViewBase, IConfirmable
    {   
        static SelectEventPhotoTagsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof( SelectEventPhotoTagsView ), new FrameworkPropertyMetadata( typeof( SelectEventPhotoTagsView ) ) );
        }
        
        public SelectEventPhotoTagsView()
            : base( null )
        {
        }
        
        /// <summary>
        /// Rejects an empty selection with a message looked up by key and returns false, leaving
        /// the stored tags unchanged.
        /// </summary>
        public bool Confirm()
        {
            ICollection<EventTag> selectedTags = selectEventPhotoTagsControl.GetSelectedTags();
            if (selectedTags.Count == 0) {
                ViewUtils.DisplayMessage(this, "S_Views_SelectEventPhotoTags_TagsAreMandatory");
                return false;
            }

            ViewNavigator.ViewState.ImportEventPhotosParams.Tags.ReplaceWithRange(selectedTags);
            return true;
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            contentControl = (ContentControl)GetTemplateChild("PART_Container");
        }
        
        protected override void OnLoaded()
        {
            base.OnLoaded();

            UnitOfWork unitOfWork = ViewState.UnitOfWork;
            Event currentEvent = ViewState.Event;

            // The search view builds this selector with false and takes its event from
            // DomainHelper; here it is built with true and the event comes from ViewState.Event.
            selectEventPhotoTagsControl = new SelectEventPhotoTagsControl(unitOfWork, currentEvent, true);
            contentControl.Content = selectEventPhotoTagsControl;
        }

        private ContentControl contentControl;
        private SelectEventPhotoTagsControl selectEventPhotoTagsControl;

    }
}
