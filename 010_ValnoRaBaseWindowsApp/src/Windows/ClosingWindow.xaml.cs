/*
 * Shows the message while the job runs and closes once the job raises Executed.
 */
using System.Windows;
using ValnoRa.Base.Jobs;

namespace ValnoRa.Base.WindowsApp.Windows
{
    public partial class ClosingWindow
    {
        public ClosingWindow(string message, Job job)
        {
            InitializeComponent();

            MessageTextBlock.Text = message;
            // Subscribed before starting, so completion during ExecuteAsync is still caught.
            job.Executed += WhenJobExecuted;

            job.ExecuteAsync();
        }

        private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
        {
            Close();
        }
    }
}
