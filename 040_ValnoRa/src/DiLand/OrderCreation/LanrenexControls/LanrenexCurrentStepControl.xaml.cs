/*
 * Draws a one-row step indicator with TotalSteps numbered circles. The current step uses
 * highlighted styles and shows its description under the circle. The whole row is rebuilt from
 * scratch on Loaded and whenever StepNumber or StepDescription changes, and the connecting line's
 * width is then recomputed from the container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    /// <summary>
    /// Interaction logic for LanrenexCurrentStepControl.xaml
    /// </summary>
    public partial class LanrenexCurrentStepControl : UserControl
    {
        /// <summary>
        /// Steps are numbered 1 to this value inclusive. StepNumber's default of 0 matches no step,
        /// so none is highlighted.
        /// </summary>
        public const int TotalSteps = 5;

        public static readonly DependencyProperty StepDescriptionProperty =
            DependencyProperty.Register("StepDescription", typeof(string), typeof(LanrenexCurrentStepControl), new UIPropertyMetadata(""));

        public string StepDescription
        {
            get { return (string)GetValue(StepDescriptionProperty); }
            set { SetValue(StepDescriptionProperty, value); }
        }

        public static readonly DependencyProperty StepNumberProperty =
            DependencyProperty.Register("StepNumber", typeof(int), typeof(LanrenexCurrentStepControl), new UIPropertyMetadata(0));

        public int StepNumber
        {
            get { return (int)GetValue(StepNumberProperty); }
            set { SetValue(StepNumberProperty, value); }
        }

        public LanrenexCurrentStepControl()
        {
            InitializeComponent();
            Loaded += WhenLoaded;
        }

        /// <summary>
        /// The range is inclusive at both ends, and only the selected step gets the text; the
        /// others get an empty description.
        /// </summary>
        private FrameworkElement BuildSteps(int min, int max, int current, string currentText)
        {
            UniformGrid panel = new UniformGrid { Rows = 1 };
            for (int i = min; i <= max; i++)
            {
                bool isSelected = i == current;
                panel.Children.Add(BuildStep(i, isSelected ? currentText : string.Empty, isSelected));
            }
            return panel;
        }

        private FrameworkElement BuildStep(int stepNumber, string stepText, bool isSelected)
        {
            // Styles are looked up on every call; FindResource throws if a key is not found.
            Style normalStepEllipseStyle = (Style)FindResource("NormalStepEllipse");
            Style currentStepEllipse = (Style)FindResource("CurrentStepEllipse");
            Style normalStepText = (Style)FindResource("NormalStepText");
            Style currentStepText = (Style)FindResource("CurrentStepText");
            Style stepDescriptionText = (Style)FindResource("StepDescriptionText");

            StackPanel stackPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            // The outer Viewbox scales the 50x50 ellipse down to a 25-unit height. The ellipse and
            // the number each sit in their own Viewbox inside one Grid, so the number is drawn
            // over the circle and scales on its own.
            Viewbox viewbox = new Viewbox { Height = 25 };
            Grid panel = new Grid();
            viewbox.Child = panel;
            
            Style style = isSelected ? currentStepEllipse : normalStepEllipseStyle;
            Ellipse ellipse = new Ellipse { Height = 50, Width = 50, Style = style };
            
            Label number = new Label { Style = isSelected ? currentStepText : normalStepText, 
                                        Content = stepNumber.ToString(), 
                                        HorizontalAlignment = HorizontalAlignment.Center, 
                                        VerticalAlignment = VerticalAlignment.Center, 
                                        Padding = new Thickness(0) };
            
            Label label = new Label { Style = stepDescriptionText, Content = new TextBlock { Text = stepText, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center }, 
                                        HorizontalAlignment = HorizontalAlignment.Center, 
                                        VerticalAlignment = VerticalAlignment.Center, 
                                        Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0) };

            panel.Children.Add(new Viewbox { Child = ellipse });
            panel.Children.Add(new Viewbox { Child = number, Margin = new Thickness(2) });

            stackPanel.Children.Add(viewbox);
            stackPanel.Children.Add(label);

            return stackPanel;

        }

        /// <summary>
        /// A change to either property rebuilds the whole row.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == StepNumberProperty)
            {
                UpdateStep();
            }
            else if (e.Property == StepDescriptionProperty)
            {
                UpdateStep();
            }
        }

        private void UpdateStep() 
        {
            StepsContainer.Child = BuildSteps(1, TotalSteps, StepNumber, StepDescription);
            // The container takes half the main window's current width.
            StepsContainer.Width = Application.Current.MainWindow.ActualWidth / 2;
            UniformGrid gr = (UniformGrid)StepsContainer.Child;
            // ActualWidth comes from the last completed layout pass. The line spans from the first
            // cell's center to the last cell's center. For example, a 600-pixel container with 5
            // cells has cells 120 wide, and the line is 600 / 5 * 4 = 480.
            StepsLine.Width = StepsContainer.ActualWidth / gr.Children.Count * (gr.Children.Count-1);
        }

        /// <summary>
        /// The first build happens here because a step number and description set before loading
        /// only take effect through a property change.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            UpdateStep();
        }
    }
}
