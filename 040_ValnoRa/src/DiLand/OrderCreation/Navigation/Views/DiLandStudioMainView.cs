/*
 * Shows a tabbed studio view. When the template is applied, the optional header element goes into
 * the template's header grid, or the grid is collapsed. The content container is then filled with
 * a TabControl that holds one tab for each (header, task) pair given to the constructor.
 * StartNewTask adds a further tab and selects it. If the container does not hold a TabControl,
 * StartNewTask hands the task to ViewUtils.StartNewTask instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using DevExpress.Xpo.DB;
using ValnoRa.DiLand.Library;
using DevExpress.Xpo.DB.Exceptions;

using ValnoRa.DiLand.OrderCreation.Views;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    public class DiLandStudioMainView : OrderViewBase, IViewTaskOwner {

        /// <summary>
        /// Optional element put into the template header. When it is null, the header grid is
        /// collapsed instead.
        /// </summary>
        private readonly FrameworkElement headerControlToApply;

        /// <summary>
        /// Each tuple pairs a localization key for the tab header with the task shown in that tab.
        /// A null task gives an empty tab. The pages are read in order each time the template is
        /// applied.
        /// </summary>
        private readonly ICollection<Tuple<string, OrderViewTask>> pages;

        private ContentControl container;

        private Grid headerControl;

        static DiLandStudioMainView() {
            // Makes WPF use the default style keyed to this type. That style's template must
            // supply PART_HeaderControl and PART_Container.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DiLandStudioMainView), new FrameworkPropertyMetadata(typeof(DiLandStudioMainView)));
        }

        public DiLandStudioMainView(FrameworkElement headerControlToApply, ICollection<Tuple<string, OrderViewTask>> pages) {
            this.headerControlToApply = headerControlToApply;
            this.pages = pages;
        }

        public override void OnApplyTemplate() {

            base.OnApplyTemplate();

            // If the template has no such part, this is null and the next lines throw.
            this.headerControl = (Grid)this.GetTemplateChild("PART_HeaderControl");

            if (this.headerControlToApply != null) {
                this.headerControl.Children.Add(this.headerControlToApply);
            } else {
                this.headerControl.Visibility = Visibility.Collapsed;
            }

            this.container = (ContentControl)this.GetTemplateChild("PART_Container");
            // Builds a new TabControl every time the template is applied, so re-applying it
            // replaces all existing tabs and their views.
            this.container.Content = this.GetContent();

        }

        public void StartNewTask(string header, OrderViewTask task) {

            // Needs OnApplyTemplate to have run first. Until then, container is null and this line
            // throws.
            TabControl tabControl = this.container.Content as TabControl;

            if (tabControl != null) {

                OrderViewState viewState = new OrderViewState();
                // Tabs opened here use CloseTab, while the fixed pages built in AddPage use
                // Hidden.
                viewState.CancelStrategy = CancelStrategy.CloseTab;

                TabItem item = new TabItem {

                    Header = LocManager.GetString(header),
                    Content = new OrderCreationView(task, viewState),

                };

                tabControl.Items.Add(item);
                // Selecting after adding brings the new tab to the front.
                item.IsSelected = true;
            } else {
                ViewUtils.StartNewTask(this, header, task);
            }
        }

        /// <summary>
        /// Only an index above zero inserts. For example, index 2 makes the tab the third one,
        /// while the default -1 and also 0 append it at the end.
        /// </summary>
        private void AddPage(TabControl tabControl, string header, OrderViewTask viewTask, bool isSelected, int index = -1) {

            OrderViewState viewState = new OrderViewState();
            viewState.CancelStrategy = CancelStrategy.Hidden;

            TabItem item = new TabItem {

                Header = LocManager.GetString(header),
                IsSelected = isSelected,

            };

            if (viewTask != null) {
				// Each page gets its own OrderViewState, so tabs share no view state.
				item.Content = new OrderCreationView(viewTask, viewState);
			}

            if (index > 0) {
                tabControl.Items.Insert(index, item);
            } else {
                tabControl.Items.Add(item);
            }
        }

        private object GetContent() {
            TabControl tabControl = new TabControl();

            foreach (var tuple in this.pages) {
                // No fixed page starts selected, and all are appended in the order of the pages
                // collection.
                this.AddPage(tabControl, tuple.Item1, tuple.Item2, false);
            }

            return tabControl;
        }
    }
}
