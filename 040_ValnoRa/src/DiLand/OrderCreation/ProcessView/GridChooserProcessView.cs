namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System.Collections;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Chooses one item from a grid with a column for each of the given property names
    /// (comma separated).
    /// </summary>
    public class GridChooserProcessView : UserControl
    {
        private readonly ListView itemsListView = new ListView { SelectionMode = SelectionMode.Single };

        public GridChooserProcessView(IEnumerable values, string columns, object defaultValue)
        {
            var grid = new GridView();
            foreach (string column in columns.Split(','))
            {
                grid.Columns.Add(new GridViewColumn { Header = column, DisplayMemberBinding = new Binding(column) });
            }

            itemsListView.View = grid;
            itemsListView.ItemsSource = values;
            itemsListView.SelectedItem = defaultValue;
            Content = itemsListView;
        }

        public object SelectedItem
        {
            get { return itemsListView.SelectedItem; }
        }
    }
}
