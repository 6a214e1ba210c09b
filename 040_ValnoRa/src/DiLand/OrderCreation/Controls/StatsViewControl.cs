/*
 * Lets the user pick up to four fields in list boxes, builds an SQL query around the controller's
 * query text from those picks, runs it through an XPO Session and shows the rows in a ListView
 * with one generated column per selected field. OnApplyTemplate must run first: it finds the
 * template parts, builds the four list boxes and sets the flag that UpdateData checks. Loading,
 * every selection change and Reset all rerun UpdateData, which rebuilds the query, data view and
 * grid columns from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Misc;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public class StatsViewControl : ViewControl
    {
        private readonly StatsViewControllerBase controller;
        private readonly List<ListBox> listBoxes = new List<ListBox>();
        private Panel groupByContainer;
        /// <summary>
        /// Set only after the template parts are looked up, so UpdateData does nothing before
        /// groupByContainer and statsListView have been assigned.
        /// </summary>
        private bool isAppliedTemplate;
        private ListView statsListView;

        public StatsViewControl(StatsViewControllerBase controller)
        {
            Loaded += WhenLoaded;
            this.controller = controller;
        }

        static StatsViewControl()
        {
            // Makes the control use the theme style keyed to this type, whose template has to
            // supply the PART_GroupByContainer and PART_StatsListView elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (StatsViewControl),
                                                     new FrameworkPropertyMetadata(typeof (StatsViewControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            groupByContainer = GetTemplateChild("PART_GroupByContainer") as Panel;
            statsListView = GetTemplateChild("PART_StatsListView") as ListView;

            isAppliedTemplate = true;

            InitializeGroupByFields();
        }

        public void Reset()
        {
            // Moving each box back to its first entry may raise SelectionChanged, which runs
            // UpdateData on its own, before the explicit call below.
            listBoxes.ForEach(x => x.SelectedIndex = 0);
            UpdateData();
        }


        private void InitializeGroupByFields()
        {
            for (var i = 0; i < 4; i++)
            {
                // Each list box gets its own list, filled from GetSelectFields, and starts on
                // index 0.
                var fields = new List<StatsQueryField>();
                fields.AddRange(controller.GetSelectFields());

                var listBox = new ListBox
                              {
                                  DisplayMemberPath = "DisplayText",
                                  ItemsSource = fields,
                                  SelectedIndex = 0
                              };

                var border = new Border
                             {
                                 Child = new HeaderedContentControl
                                         {
                                             Header = LocManager.GetString("S_Views_Stats_GroupBy"),
                                             Content = listBox
                                         },
                                 Margin = (Thickness) FindResource("HalfMargin")
                             };

                listBox.SelectionChanged += WhenListBoxSelectionChanged;


                groupByContainer.Children.Add(border);
                listBoxes.Add(listBox);
            }
        }

        private void UpdateData()
        {
            if (!isAppliedTemplate)
                return;

            var selectedFields = new List<StatsQueryField>();
            var groupByFields = new List<StatsQueryField>();
            var selectFields = new List<StatsQueryField>();

            foreach (var listBox in listBoxes)
            {
                // Entries with an empty FieldName add nothing, and a field picked in several boxes
                // is kept once, first pick first: picks A, A, B and an empty entry give [A, B].
                if (listBox.SelectedItem is StatsQueryField field)
                {
                    if (!string.IsNullOrEmpty(field.FieldName))
                    {
                        if (!selectedFields.Any(x => x.FieldName.Equals(field.FieldName)))
                            selectedFields.Add(field);
                    }
                }
            }

            // The SELECT list is the picked fields followed by the controller's GetGroupByFields.
            // Only the picked fields go into GROUP BY and ORDER BY, so with [A, B] they give "
            // GROUP BY A.GroupBy, B.GroupBy".
            selectFields.AddRange(selectedFields);
            selectFields.AddRange(controller.GetGroupByFields());

            groupByFields.AddRange(selectedFields);

            var select = string.Join(", ", selectFields.Select(x => x.Select));
            var groupBy = string.Empty;
            var orderBy = string.Empty;

            // With nothing picked, no GROUP BY or ORDER BY clause is added.
            if (groupByFields.Count > 0)
            {
                groupBy = " GROUP BY " + string.Join(", ", groupByFields.Select(x => x.GroupBy));
                orderBy = " ORDER BY " + string.Join(", ", groupByFields.Select(x => x.OrderBy));
            }

            using (var uow = new Session())
            {
                // The controller's query is a format string: {0} receives the SELECT list and {1}
                // the GROUP BY clause. ORDER BY is appended after the whole formatted query.
                var query = string.Format(controller.GetQuery(), select, groupBy);

                if (StringUtils.HasContent(orderBy))
                    query = query + " " + orderBy;

                var data = uow.ExecuteQuery(query);

                var view = new XPDataView();

                // Properties are added in the same order as the SELECT list, so each result column
                // lines up with a view property.
                foreach (var viewField in selectFields)
                    view.AddProperty(viewField.Binding, viewField.FieldType);

                view.LoadData(data);

                var grid = new GridView();

                foreach (var gridField in selectFields)
                {
                    // The binding path is the same Binding name used for the view property above.
                    // A field's Format, when it has one, becomes the cell's StringFormat.
                    var binding = new Binding(gridField.Binding);
                    if (!string.IsNullOrEmpty(gridField.Format))
                        binding.StringFormat = gridField.Format;

                    grid.Columns.Add(
                        new GridViewColumn
                        {
                            Header = gridField.DisplayText,
                            DisplayMemberBinding = binding
                        });
                }

                // The grid and item source are replaced on every call, not updated in place.
                statsListView.View = grid;
                statsListView.ItemsSource = view;
            }
        }

        private void WhenListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateData();
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }
    }
}
