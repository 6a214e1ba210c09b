/*
 * Lists the transfer orders of one status for the output profile stored in the view state, and
 * offers commands that change, delete, move, burn or upload them. The status given to the
 * constructor fixes which command groups are visible, and the profile is loaded only when the view
 * loads. Until then every order query returns an empty list. Each command that edits orders
 * applies its change to every order, commits the unit of work once and reloads the list box, so
 * the list keeps showing only orders that still have the view's status.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.WindowsApp.Windows;
    using ValnoRa.Base.Collections;
    using ValnoRa.DiLand.WindowsApp.Commands;

    public class FilteredByStatusTransferOrdersView : DataOrderViewBase {
        private ListBox listBox;
        private OutputProfile outputProfile;
        private readonly TransferOrderStatus status;

        static FilteredByStatusTransferOrdersView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FilteredByStatusTransferOrdersView),
                new FrameworkPropertyMetadata(typeof(FilteredByStatusTransferOrdersView)));
        }

        public FilteredByStatusTransferOrdersView(TransferOrderStatus status) {
            this.status = status;
        }

        /// <summary>
        /// These three visibility properties depend only on the constructor status, so at most one
        /// command group shows. Suspended shows confirmation, transferred or trashed shows history,
        /// and transferible shows the transferible commands; any other status hides all three.
        /// </summary>
        public Visibility ShowConfirmationCommands {
            get { return (status == TransferOrderStatus.Suspended) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ShowHistoryCommands {
            get { return (status == TransferOrderStatus.Transferred || status == TransferOrderStatus.Trashed) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ShowTransferibleCommands {
            get { return (status == TransferOrderStatus.Transferible) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The template must supply a ListBox named PART_ListBox; if the part is missing the
            // cast yields null and the next line throws.
            listBox = (ListBox) GetTemplateChild("PART_ListBox");
            listBox.DisplayMemberPath = "Number";
        }

        protected override void OnLoaded() {
            base.OnLoaded();
            // Without a view state the profile stays null, so GetOrders returns an empty list and
            // every command gated on ExistsOrders stays disabled.
            if (ViewState != null) {
                outputProfile = UnitOfWork.GetObjectByKey<OutputProfile>(ViewState.TransferOrdersParams.OutputProfileKey);
            }
        }

        protected override void RegisterCommands(CommandRegistry r) {
            base.RegisterCommands(r);

            // These bulk commands act on the profile's whole order list, so their enabling check
            // counts all orders. The selected-order commands below count only the list box
            // selection.
            r.Register("UploadTransferibleOrders", UploadOrders, () => ExistsOrders(false));
            r.Register("MoveTransferibleOrders", MoveOrders, () => ExistsOrders(false));
            r.Register("BurnTransferibleOrders", BurnOrders, () => ExistsOrders(false));

            r.Register("ConfirmSelectedOrders", () => ChangeStatusOfSelectedOrders(TransferOrderStatus.Transferible),
                       () => ExistsOrders(true));
            r.Register("RestoreSelectedOrders", RestoreSelectedOrders, () => ExistsOrders(true));
            r.Register("SuspendSelectedOrders", () => ChangeStatusOfSelectedOrders(TransferOrderStatus.Suspended),
                       () => ExistsOrders(true));
            // Trashing goes through the order's SetTrashed instead of a plain status assignment
            // like the neighbouring commands.
            r.Register("TrashSelectedOrders", () => ChangeOrders(GetSelectedOrders(), order => order.SetTrashed()),
                       () => ExistsOrders(true));

            r.Register("ConfirmOpenedOrders", () => ChangeStatusOfOpenedOrders(TransferOrderStatus.Transferible),
                       () => ExistsOrders(false));
            r.Register("DeleteOpenedOrders", DeleteOpenedOrders, () => ExistsOrders(false));

            r.Register("VerifyConnectivity", new VerifyConnectivityCommand());
        }

        /// <summary>
        /// Reassigning ItemsSource replaces the shown items, so the first order is selected again
        /// whenever any exist.
        /// </summary>
        protected override void UpdateData() {
            if (listBox != null) {
                ICollection<TransferOrder> orders = GetOrders();
                listBox.ItemsSource = orders;
                if (orders.Count > 0) {
                    listBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// All edits share one commit: with three orders, three actions run, then a single
        /// CommitChanges saves them. The refresh then drops orders whose status no longer matches
        /// the view.
        /// </summary>
        private void ChangeOrders(IEnumerable<TransferOrder> orders, Action<TransferOrder> action) {
            foreach (TransferOrder order in orders) {
                action(order);
            }
            UnitOfWork.CommitChanges();
            UpdateData();
        }

        private void ChangeStatusOfOpenedOrders(TransferOrderStatus newStatus) {
            ChangeStatusOfOrders(GetOrders(), newStatus);
        }

        private void ChangeStatusOfOrders(IEnumerable<TransferOrder> orders, TransferOrderStatus newStatus) {
            ChangeOrders(orders, order => order.Status = newStatus);
        }

        private void ChangeStatusOfSelectedOrders(TransferOrderStatus newStatus) {
            ChangeStatusOfOrders(GetSelectedOrders(), newStatus);
        }

        private void DeleteOpenedOrders() {
            // Nothing is deleted unless the user confirms, and the orders are queried inside the
            // callback, when it runs.
            ViewUtils.ShowConfirmation(this, "Eliminare definitivamente gli ordini?", () => ChangeOrders(GetOrders(), order => order.Delete()));
        }

        private bool ExistsOrders(bool selected) {
            if (selected)
                return GetSelectedOrders().Count > 0;

            return GetOrders().Count > 0;
        }

        /// <summary>
        /// Orders are read from the unit of work on each call, so enabling checks and commands see
        /// the stored state rather than the list box contents.
        /// </summary>
        private ICollection<TransferOrder> GetOrders() {
            if (outputProfile == null)
                return new List<TransferOrder>();

            return DomainHelper.GetTransferOrdersByStatus(UnitOfWork, outputProfile.Oid, status);
        }

        private ICollection<TransferOrder> GetSelectedOrders() {
            if (listBox == null)
                return new List<TransferOrder>();

            // The selection is copied into a new list, so the set a command iterates stays fixed
            // while orders change and the list reloads.
            return listBox.SelectedItems.Cast<TransferOrder>().ToList();
        }

        private void MoveOrders() {
            DirectoryInfoEx selectedDirectory = ValnoRa.Base.Utils.DialogUtils.SelectDirectory("MoveOrders", null);
            // A null folder result skips the move. The command is enabled only when orders exist,
            // which requires a loaded profile, so outputProfile is set here.
            if (selectedDirectory != null) {
                Job job = outputProfile.GetMoveOrdersJob(selectedDirectory.FullName);
                if (job != null) {
                    ExecuteJobWindow.ExecuteJob(this, job, false);
                    UpdateData();
                }
            }
        }

        private void BurnOrders() {
            Job job = outputProfile.GetBurnOrdersJob();
            if (job != null) {
                ExecuteJobWindow.ExecuteJob(this, job, false);
                UpdateData();
            }
        }

        /// <summary>
        /// Restoring unprotects each order, makes it transferible again and hands it to its own
        /// output profile to be transferred again, all under one commit.
        /// </summary>
        private void RestoreSelectedOrders() {
            ChangeOrders(GetSelectedOrders(), order => {
                order.Unprotect();
                order.Status = TransferOrderStatus.Transferible;
                order.OutputProfile.TransferOrderAgain(order);
            });
        }

        /// <summary>
        /// Every job from the profile's upload jobs runs even after an earlier one fails. The
        /// finally block reloads the list even on the early return or an exception.
        /// </summary>
        private void UploadOrders() {
            try {
                if (!outputProfile.ThereAreUploadProfiles()) {
                    ViewUtils.ShowMessage(this, "S_Texts_NoUploadProfiles");
                    return;
                }

                Exception firstException = null;
                ICollection<Job> uploadJobs = outputProfile.GetUploadOrdersJobs(TimeSpan.Zero);
                foreach (Job job in uploadJobs) {
                   JobExecution execution = ExecuteJobWindow.ExecuteJobEx(this, job, false);
                    if (execution != null) {
                        // Only the first failure is kept: if jobs A and B both throw, only A's
                        // exception is shown.
                        firstException = firstException ?? execution.ThrownException;
                    }
                }
                if (firstException != null) {
                    ValnoRa.Base.Utils.DialogUtils.ShowException(this, firstException);
                }
            } finally {
                UpdateData();
            }
        }
    }
}
