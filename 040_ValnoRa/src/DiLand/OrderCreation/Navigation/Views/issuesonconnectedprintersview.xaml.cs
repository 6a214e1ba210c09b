/*
 * Shows printer status and re-checks the connected printers every three seconds, or on the
 * "VerifyAndContinue" command, until none report issues. Then it stops polling and moves the order
 * flow to the next view.
 */
using System;
using System.Windows;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for IssuesOnConnectedPrintersView.xaml
    /// </summary>
    
    public partial class IssuesOnConnectedPrintersView {
        private readonly CommandRegistry registry;
        private readonly JobScheduler scheduler = new JobScheduler();

        private bool done;

        public IssuesOnConnectedPrintersView() {
            this.InitializeComponent();

            registry = new CommandRegistry(this);
            registry.Register("VerifyAndContinue", VerifyAndContinue);

            this.Unloaded += WhenUnloaded;

            scheduler.ScheduleEvery(TimeSpan.FromSeconds(3), new RelayJob(VerifyAndContinue));

            // Shows printer status straight away instead of waiting for the first check.
            RefreshPrinters();
        }

        private void RefreshPrinters() {
            PrintersContainer.Child = new PrintersStatusView();
        }

        private void VerifyAndContinue() {
            bool issues = DomainHelper.ThereAreIssuesOnConnectedPrinters();

            // The outcome is handled on the UI dispatcher, so done is only read and set there.
            this.Dispatcher.Invoke(new Action(() => {
                if (!issues) { 
                    // Guards against a tick and a command both finding no issues and navigating
                    // twice.
                    if (done)
                        return;

                    done = true;
                        
                    scheduler.Stop();

                    var navigator = this.GetViewNavigator<OrderViewState>();
                    // Without a navigator nothing happens, and polling is already stopped.
                    if (navigator != null)
                        navigator.ActivateNextView();
                }
                else {
                    RefreshPrinters();
                }
            }));
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e) {
            // Polling ends when the view unloads.
            scheduler.Stop();
        }
    }
}
