/*
 * Lets the user pick existing event tags in a list box and, optionally, type new tag names as
 * comma-separated text. GetSelectedTags merges the selected EventTag items with tags obtained from
 * DomainHelper.CreateNewTags for the typed names. Those tags use the view manager's unit of work
 * and the family's TagPresentationCategory. HasSelectedTags reports whether either source has
 * content, and the constructor decides whether the new-tags box is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.WindowsApp.Controls
{
    /// <summary>
    /// Interaction logic for EventTagFamilyTagsSelectionControl.xaml
    /// </summary>
    public partial class EventTagFamilyTagsSelectionControl : UserControl
    {
        private readonly EventTagFamily tagFamily;

        private readonly UnitOfWorkViewManager viewManager;

        public EventTagFamilyTagsSelectionControl()
        {
            this.InitializeComponent();
        }

        public EventTagFamilyTagsSelectionControl(UnitOfWork unitOfWork, EventTagFamily tagFamily, bool canCreateTags)
            : this()
        {
            this.viewManager = new UnitOfWorkViewManager(this, unitOfWork, this.UpdateData, true);
            this.tagFamily = tagFamily;
            // With canCreateTags false, the new-tags box is collapsed and takes no layout space.
            this.NewTagsBox.Visibility = canCreateTags ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the selected list items first, followed by the tags returned for the typed
        /// names. CreateNewTags is called on every call that finds typed names. With no selection
        /// and no typed names the result is an empty list.
        /// </summary>
        public ICollection<EventTag> GetSelectedTags()
        {
            List<EventTag> result = new List<EventTag>();
            result.AddRange(this.TagsListBox.SelectedItems.Cast<EventTag>());

            // The set drops repeated names, so "a, b, a" passes a and b on once each. Comparison
            // is case-sensitive, so "A" and "a" both remain.
            HashSet<string> newTags = new HashSet<string>();
            
            foreach (string newTag in GetNewTypedTags(this.NewTagsTextBox.Text))
            {
                bool existsInSelected = false;

                if (!existsInSelected)
                {
                    newTags.Add(newTag);
                }
            }

            // CreateNewTags is reached only when at least one non-empty name was typed.
            if (newTags.Count > 0)
            {                
                foreach (EventTag newTag in DomainHelper.CreateNewTags(this.viewManager.UnitOfWork, this.tagFamily.TagPresentationCategory, newTags))
                {
                    result.Add(newTag);
                }
            }

            return result;
        }

        public bool HasSelectedTags()
        {
            // Text consisting only of whitespace counts as empty. Any other text counts without
            // being split into names.
            return this.TagsListBox.SelectedItems.Count > 0 || !string.IsNullOrEmpty(this.NewTagsTextBox.Text.Trim());
        }

        public void SetTags(IEnumerable<EventTag> tags)
        {
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops empty ones. For example, " red, ,blue ,"
        /// gives "red" and "blue". Null or empty input gives an empty list.
        /// </summary>
        private IEnumerable<string> GetNewTypedTags(string newTags)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrEmpty(newTags))
            {
                foreach (string t in newTags.Split(','))
                {
                    string newTag = t.Trim();

                    if (!string.IsNullOrEmpty(newTag))
                    {
                        result.Add(newTag);
                    }
                }
            }

            return result;
        }

        private void UpdateData()
        {
        }
    }
}
