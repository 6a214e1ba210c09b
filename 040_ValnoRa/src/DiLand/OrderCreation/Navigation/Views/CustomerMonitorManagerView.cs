/*
 * Builds the customer-monitor screen by giving each active display its own order-creation view.
 * OnApplyTemplate puts the result of GetContent into the template's container. GetContent asks
 * DisplayHelper for the active displays. With none or one display it returns a single view. With
 * more it returns a TabControl that has one tab per display. GetDisplayContent builds each view
 * from a new CustomerMonitorViewTask and a starting OrderViewState that carries the display id.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;

using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class CustomerMonitorManagerView : OrderViewBase
    {
        #region Costruttori

        static CustomerMonitorManagerView()
        {
            // Makes the theme look up this type's own default style, whose template must contain
            // PART_Container.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomerMonitorManagerView), new FrameworkPropertyMetadata(typeof(CustomerMonitorManagerView)));
        }

        public CustomerMonitorManagerView()
            : base(null)
        {
        }

        #endregion

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The direct cast requires a ContentControl named PART_Container; if the part is
            // absent, the next line throws.
            ContentControl container = (ContentControl)GetTemplateChild("PART_Container");
            // The content is rebuilt each time the template is applied, so every application
            // creates new order-creation views.
            container.Content = this.GetContent();
        }

        #endregion

        #region Metodi (private)

        private object GetContent()
        {
            var displays = DisplayHelper.GetActiveDisplays();

            if (displays.Count == 0)
            {
                // In caso di nessun monitor attivo, non si usa alcun tab.
                return this.GetDisplayContent(null);
            }
            
            if (displays.Count == 1)
            {
                // In caso di un solo monitor attivo, non si usa alcun tab.
                return this.GetDisplayContent(displays.Single().DisplayId);
            }

            // ...altrimenti, se ci sono più monitor attivi...
            // ...si crea un tab per ogni monitor.

            TabControl tabControl = new TabControl();

            // The counter is 1-based and follows the order GetActiveDisplays returns; three
            // displays get the headers "Monitor 1", "Monitor 2" and "Monitor 3".
            int monitorNumber = 0;
            foreach (var display in displays)
            {
                monitorNumber += 1;

                object content = this.GetDisplayContent(display.DisplayId);

                TabItem tabItem = new TabItem();
                tabItem.Header = "Monitor " + monitorNumber;
                tabItem.Content = content;

                tabControl.Items.Add(tabItem);
            }

            return tabControl;
        }

        private object GetDisplayContent(string displayId)
        {
            // Recupera la view "iniziale" per il monitor cliente.
            var viewTask = new CustomerMonitorViewTask();
            // Each monitor starts with its own display id, or null when no display is active. Its
            // cancel strategy restarts the view task instead of leaving it.
            var initialState = new OrderViewState
            {
                CustomerMonitorId = displayId,
                CancelStrategy = CancelStrategy.RestartViewTask
            };
            return new OrderCreation.Views.OrderCreationView(viewTask, initialState);
        }

        #endregion
    }
}
