/*
 * Builds a tabbed view of transfer orders from its template. The tabs hold Transferible,
 * Suspended, Transferred and Trashed lists, each filtered by that status. On load it picks a
 * default SelvaLor output profile if none is set and expands its dialog. When built with
 * `showWarningOnNext`, `Confirm` asks the user before leaving if pending transfer orders exist.
 */
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class TransferOrdersView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// When false, `Confirm` returns true at once and never opens a database session.
        /// </summary>
        private readonly bool showWarningOnNext;
        private System.Windows.Controls.TabControl tabControl;

        static TransferOrdersView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransferOrdersView),
                                                     new FrameworkPropertyMetadata(typeof(TransferOrdersView)));
        }

        public TransferOrdersView(bool showWarningOnNext = false)
            : base(null)
        {
            this.showWarningOnNext = showWarningOnNext;
        }

        #region IConfirmable

        /// <summary>
        /// ATENCION: este codigo se llama tambien desde <see cref="ValnoRa.DiLand.OrderCreation.MainWindow"/>
        /// </summary>
        public bool Confirm()
        {
            if (!showWarningOnNext)
                return true;

            // A fresh session is used only for this check and disposed before returning, so no
            // objects are kept from it.
            using (var session = new Session())
            {
                if (DomainHelper.ThereArePendingTrasferOrders(session))
                {
                    // Declining the question makes `Confirm` return false; accepting it, or having
                    // no pending orders, falls through to true.
                    if (!DialogUtils.ShowQuestion(this, LocManager.GetString("S_Views_TransferOrdersView_ThereAreTransferibleOrders")))
                        return false;
                }
            }

            return true;
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply `PART_TabControl` as a `TabControl`; a missing part leaves
            // the field null, and the first `Items.Add` then throws.
            this.tabControl = (System.Windows.Controls.TabControl)this.GetTemplateChild("PART_TabControl");

            // Tabs are added in a fixed order, so the first tab shown is Transferible.
            this.tabControl.Items.Add(new System.Windows.Controls.TabItem()
            {
                Header = LocManager.GetString("S_Views_TransferOrdersView_Transferible"),
                Content = new FilteredByStatusTransferOrdersView(TransferOrderStatus.Transferible)
            });

            this.tabControl.Items.Add(new System.Windows.Controls.TabItem()
            {
                Header = LocManager.GetString("S_Views_TransferOrdersView_Suspended"),
                Content = new FilteredByStatusTransferOrdersView(TransferOrderStatus.Suspended)
            });

            this.tabControl.Items.Add(new System.Windows.Controls.TabItem()
            {
                Header = LocManager.GetString("S_Views_TransferOrdersView_Transferred"),
                Content = new FilteredByStatusTransferOrdersView(TransferOrderStatus.Transferred)
            });

            this.tabControl.Items.Add(new System.Windows.Controls.TabItem()
            {
                Header = LocManager.GetString("S_Views_TransferOrdersView_Trashed"),
                Content = new FilteredByStatusTransferOrdersView(TransferOrderStatus.Trashed)
            });
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // A profile chosen earlier is kept. Otherwise the first SelvaLor profile found becomes
            // the default. If none exists, the key stays null.
            if (this.ViewNavigator.ViewState.TransferOrdersParams.OutputProfileKey == null)
            {
                using (var session = new Session())
                {
                    // Which profile wins depends on the order `GetOutputProfiles` returns;
                    // profiles of other types are skipped by `OfType`.
                    var selvaLorOutputProfile = DomainHelper.GetOutputProfiles(session).OfType<SelvaLorOutputProfile>().FirstOrDefault();
                    if (selvaLorOutputProfile != null)
                    {
                        this.ViewNavigator.ViewState.TransferOrdersParams.OutputProfileKey = selvaLorOutputProfile.Oid;
                    }
                }
            }
            // Runs on every load, whether or not a profile was chosen above.
            DialogControl.ExpandToMax(this);
        }
    }
}
