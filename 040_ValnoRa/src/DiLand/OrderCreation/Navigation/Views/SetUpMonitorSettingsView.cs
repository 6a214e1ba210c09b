/*
 * Shows the system's displays as buttons laid out on a canvas to match their positions, and opens
 * an editor for a display's settings when its button is clicked. UpdateDisplays runs from
 * OnApplyTemplate, by command and after each edit. It refreshes the helper's data, rebuilds the
 * buttons and keeps the loaded list in a field so the edit dialog can save it.
 */
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SetUpMonitorSettingsView : OrderViewBase
    {
        static SetUpMonitorSettingsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SetUpMonitorSettingsView), new FrameworkPropertyMetadata(typeof(SetUpMonitorSettingsView)));
        }

        private Canvas displaysCanvas;
        private StoredList<Library.Domain.Display> displays;

        public SetUpMonitorSettingsView() : base() 
        {
           
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            displaysCanvas = (Canvas)GetTemplateChild("PART_Monitors");

            UpdateDisplays();

        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
         
            r.Register("IdentifyDisplays", () => ValnoRa.DiLand.WindowsApp.Helpers.DisplayHelper.IdentifyDisplays());
            // This command refreshes the helper's display data and rebuilds the buttons through
            // the private UpdateDisplays.
            r.Register("UpdateDisplays", () => UpdateDisplays());
        }

        private void UpdateDisplays()
        {
            DisplayHelper.UpdateDisplays();

            displaysCanvas.Children.Clear();

            // Starts empty so that the first Union takes the first display's rectangle as it is.
            Rect totalRect = Rect.Empty;


            displays = DisplayHelper.GetAllDisplays();

            // Hidden displays get no button but stay in the list that is saved.
            foreach (var item in displays.Where(display=>!display.IsHidden))
            {
                var button = new Button();

                button.Content = new Viewbox { Child = new TextBlock { Text = Convert.ToString(item.VisualIdentification) } };

                button.Tag = item;
                button.Click += b_Click;

                var rect = new Rect(item.Left, item.Top, item.Width, item.Height);
                totalRect.Union(rect);

                Canvas.SetTop(button, item.Top);
                Canvas.SetLeft(button, item.Left);
                button.Height = item.Height;
                button.Width = item.Width;

                displaysCanvas.Children.Add(button);
            }

            // Shifts every button so the union's top-left becomes the canvas origin. For example,
            // with displays at left -1920 and 0, each 1920 wide, the union starts at -1920. The
            // buttons move to 0 and 1920, and the canvas becomes 3840 wide.
            foreach (Control c in displaysCanvas.Children)
            {
                Canvas.SetTop(c, Canvas.GetTop(c) + (-1 * totalRect.Top));
                Canvas.SetLeft(c, Canvas.GetLeft(c) + (-1 * totalRect.Left));
            }

            displaysCanvas.Height = totalRect.Height;
            displaysCanvas.Width = totalRect.Width;

        }

        void b_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var display = (Library.Domain.Display)button.Tag;

            // The string names the display properties shown in the editor.
            var v = new EditObjectPropertiesProcessView(this, display, "IsActive+Interval,Rows+Columns,SlideshowCode");


            // The whole display list is handed over for saving, along with UpdateDisplays to
            // rebuild the buttons.
            ViewUtils.OpenDialog(this, "Monitor", v, () => displays.Save(), () => UpdateDisplays());
        }
    }
}
