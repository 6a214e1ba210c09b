using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Commanding;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Process view used by <see cref="ChooserProcess"/>.
    /// </summary>
    public partial class ChooserProcessView : UserControl, IConfirmable
    {
        private readonly CommandRegistry registry;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooserProcessView"/> class.
        /// </summary>
        public ChooserProcessView()
        {
            InitializeComponent();

            // The registry exposes SelectAll and UnselectAll as named commands bound to the list
            // box.
            registry = new CommandRegistry(this);
            registry.Register("SelectAll", ItemsListBox.SelectAll);
            registry.Register("UnselectAll", ItemsListBox.UnselectAll);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooserProcessView"/> class specifyng values, 
        /// DisplayMemberPath and default item, custom versions.
        /// </summary>
        /// <param name="values">The items to choose from.</param>
        public ChooserProcessView(IEnumerable values, string displayMemberPath = null, object defaultValue = null, bool multiSelection = false, ICollection defaultValues = null)
            : this()
        {
            ItemsListBox.ItemsSource = values;
            if (displayMemberPath != null)
            {
                ItemsListBox.DisplayMemberPath = displayMemberPath;
            }
            // In multiple mode the select-all commands are shown and defaultValues preselects
            // items; defaultValue is ignored.
            if (multiSelection)
            {
                ItemsListBox.SelectionMode = SelectionMode.Multiple;
                MultiSelectionCommands.Visibility = Visibility.Visible;
                if (defaultValues != null && defaultValues.Count > 0)
                {
                    // Default values replace the current selection only when at least one is
                    // given; otherwise nothing is selected.
                    CollectionUtils.ReplaceWithRange(ItemsListBox.SelectedItems, defaultValues);
                }
            }
            else
            {
                MultiSelectionCommands.Visibility = Visibility.Collapsed;
                if (defaultValue != null)
                {
                    ItemsListBox.SelectedItem = defaultValue;
                }
                else
                {
                    // With no default value the first item is selected; on an empty list nothing
                    // is selected.
                    ItemsListBox.SelectedIndex = 0;
                }
            }
            // Only single selection scrolls the chosen item into view; multi selection leaves the
            // list at its top.
            if (!multiSelection && ItemsListBox.SelectedItem != null)
            {
                ItemsListBox.ScrollIntoView(ItemsListBox.SelectedItem);
            }
            ItemsListBox.Focus();
        }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return ItemsListBox.SelectedItem; }
        }



        /// <summary>
        /// Gets the selected item(s).
        /// </summary>
        public IList SelectedItems
        {
            get { return ItemsListBox.SelectedItems; }
        }

        /// <summary>
        /// Confirms that the process can be ended.
        /// </summary>
        /// <returns>true.</returns>
        public bool Confirm()
        {
            return true;
        }
    }
}
