/*
 * Code-behind for the event-tag panel of photo editing, which lists the current event's
 * default-family tags and reports tag choices through named commands. `PushTags` sends the
 * selected tags as the parameter of a parameterized command: "ApplyEventTags" when the user
 * changes the selection, or one of the two "ApplySameTags…" commands. `SetTags` changes the
 * selection from code and sets `isLoading` so the change is not pushed back. Tags are read from
 * the session passed to the second constructor; the parameterless constructor alone leaves it null
 * and loads no tags.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Interaction logic for EditPhotosEventTagsControl.xaml
    /// </summary>
    public partial class EditPhotosEventTagsControl
    {
        /// <summary>
        /// Maps the four command names to the methods below; it is created with this control as its
        /// owner.
        /// </summary>
        private readonly CommandRegistry registry;
        /// <summary>
        /// True only while `SetTags` is changing the selection.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Read by `ReloadTags`; it is separate from the units of work that the tag dialogs create
        /// and commit.
        /// </summary>
        private Session session;

        public EditPhotosEventTagsControl()
        {
            this.InitializeComponent();

            this.registry = new CommandRegistry(this);
            this.registry.Register("ApplySameTagsToAllPhotos", this.ApplySameTagsToAllPhotos);
            this.registry.Register("ApplySameTagsToNextPhotos", this.ApplySameTagsToNextPhotos);
            this.registry.Register("ChangeTags", this.ChangeTags);
            this.registry.Register("CreateTags", this.CreateTags);
        }

        private void ChangeTags()
        {
            var uow = new UnitOfWork();
            var evt = DomainHelper.GetCurrentEvent(uow);
            // The dialog edits the event's default tag presentation category within its own new
            // unit of work.
            var listView = new EditPresentationCategoryView(new EventTagPresentationController(evt.GetDefaultTagFamily().TagPresentationCategory), evt.UnitOfWork);
            // The first callback does nothing; the second commits the dialog's unit of work and
            // then reloads the list from `this.session`.
            this.OpenDialog("Tag", listView, () => { }, () =>
            {
                uow.CommitChanges();
                this.ReloadTags();
            });
        }

        private void CreateTags()
        {
            var input = new InputControl(string.Empty, false);

            this.OpenDialog("S_Config_EventTags_CreateTags", "S_Config_EventTags_CreateTags_Help", input, () =>
            {
                using (var uow = new UnitOfWork())
                {
                    if (!string.IsNullOrEmpty(input.TypedText))
                    {
                        // The text is split on commas as typed, so "red, blue" gives "red" and "
                        // blue", with the space kept.
                        var items = input.TypedText.Split(',').ToList();
                        if (items.Count > 0)
                        {
                            var evt = DomainHelper.GetCurrentEvent(uow);
                            var presCategory = evt.GetDefaultTagFamily().TagPresentationCategory;
                            DomainHelper.CreateNewTags(uow, presCategory, items);
                            uow.CommitChanges();
                            // The new tags are committed before the reload, so the reload can read
                            // them through `this.session`.
                            this.ReloadTags();
                        }
                    }
                }
            });
        }

        private void ReloadTags()
        {
            var ev = DomainHelper.GetCurrentEvent(this.session);
            var tags = ev.GetDefaultTagFamily().GetAllTags(true);
            this.TagsListBox.ItemsSource = tags;
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the markup and command registry exist
        /// before the tags are loaded.
        /// </summary>
        public EditPhotosEventTagsControl(Session session)
            : this()
        {
            this.session = session;
            this.ReloadTags();
        }

        public void SetTags(IEnumerable<EventTag> tags)
        {
            // The flag is reset in `finally`, so selection pushes resume even if adding a tag
            // throws.
            this.isLoading = true;
            try
            {
                this.TagsListBox.UnselectAll();
                foreach (EventTag tag in tags)
                {
                    this.TagsListBox.SelectedItems.Add(tag);
                }
            }
            finally
            {
                this.isLoading = false;
            }
        }

        private void ApplySameTagsToAllPhotos()
        {
            this.PushTags("ApplySameTagsToAllPhotos");
        }

        private void ApplySameTagsToNextPhotos()
        {
            this.PushTags("ApplySameTagsToNextPhotos");
        }

        private void PushTags(string commandName)
        {
            // Copies the selection into a new list, so the command receives a snapshot. An empty
            // selection sends an empty list.
            var selectedTags = new List<EventTag>();
            foreach (EventTag tag in this.TagsListBox.SelectedItems)
            {
                selectedTags.Add(tag);
            }

            this.ExecuteParameterizedCommand(commandName, selectedTags);
        }

        private void WhenTagsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.isLoading)
            {
                // Selection changes made by the user are reported immediately; changes made by
                // `SetTags` are skipped.
                this.PushTags("ApplyEventTags");
            }
        }
    }
}
