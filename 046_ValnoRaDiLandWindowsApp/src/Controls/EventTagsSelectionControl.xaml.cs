/*
 * Shows one tag-selection child control for each tag family of an event, laid out in as many
 * columns as there are families. It gathers selected tags from those children or pushes tags into
 * them. UpdateData builds the children and is handed to a UnitOfWorkViewManager as its refresh
 * callback. The public queries just walk whatever children the container holds at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain; 
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.WindowsApp.Controls
{
    /// <summary>
    /// Interaction logic for EventTagsSelectionControl.xaml
    /// </summary>
    public partial class EventTagsSelectionControl : UserControl
    {
        private readonly bool canCreateTags;
        private readonly Event eventToUse;
        private readonly UnitOfWorkViewManager viewManager;

        public EventTagsSelectionControl(UnitOfWork unitOfWork, Event eventToUse, bool canCreateTags) : this()
        {
            // UpdateData later reads the unit of work back through viewManager.UnitOfWork to build
            // each family control.
            viewManager = new UnitOfWorkViewManager(this, unitOfWork, UpdateData, true);
            this.eventToUse = eventToUse;
            this.canCreateTags = canCreateTags;
        }

        public EventTagsSelectionControl()
        {
            InitializeComponent();
        }

        public ICollection<EventTag> GetSelectedTags()
        {
            var result = new List<EventTag>();
            foreach (EventTagFamilyTagsSelectionControl control in GetControls())
                result.AddRange(control.GetSelectedTags());

            return result;
        }

        public bool HasSelectedTags()
        {
            // Stops at the first family that reports a selection; with no families it returns
            // false.
            foreach (EventTagFamilyTagsSelectionControl control in GetControls())
                if (control.HasSelectedTags())
                    return true;

            return false;
        }

        public void SetTags(IEnumerable<EventTag> tags)
        {
            // Every family control receives the full tag sequence, not a per-family subset.
            foreach (var control in GetControls())
                control.SetTags(tags);
        }

        private IEnumerable<EventTagFamilyTagsSelectionControl> GetControls()
        {
            // The cast relies on the container holding only family controls, since UpdateData adds
            // nothing else.
            return Container.Children.Cast<EventTagFamilyTagsSelectionControl>();
        }
        
        private void UpdateData()
        {
            // The families are reloaded before they are read, and old children are cleared so no
            // stale family controls remain. For example, three families give three columns and
            // three controls.
            eventToUse.TagFamilies.Reload();
            Container.Children.Clear();
            XPCollection<EventTagFamily> tagfamilies = eventToUse.TagFamilies;
            Container.Columns = tagfamilies.Count;
            foreach (EventTagFamily family in tagfamilies)
            {
                var control = new EventTagFamilyTagsSelectionControl(viewManager.UnitOfWork, family, canCreateTags);
                Container.Children.Add(control);
            }
        }
    }
}
