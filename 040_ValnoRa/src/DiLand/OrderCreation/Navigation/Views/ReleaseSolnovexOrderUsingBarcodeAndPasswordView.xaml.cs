/*
 * Looks up an order from a barcode and a password typed into two template text boxes, then hands
 * any match to the enclosing OrderView for verification and processing, or shows a message when
 * nothing matches. OnApplyTemplate fetches the boxes, Confirm records which empty box should be
 * focused next, and OnFocused applies that focus once and then clears it.
 */
using System;

using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp;
using System.Windows.Controls;

using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ReleaseSolnovexOrderUsingBarcodeAndPasswordView : OrderViewBase, IConfirmable
    {
        TextBox barcodeTextBox;
        /// <summary>
        /// Set by Confirm and consumed by OnFocused, which resets it to null after focusing.
        /// </summary>
        UIElement nextElementToFocus;
        TextBox passwordTextBox;

        static ReleaseSolnovexOrderUsingBarcodeAndPasswordView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReleaseSolnovexOrderUsingBarcodeAndPasswordView),
                new FrameworkPropertyMetadata(typeof(ReleaseSolnovexOrderUsingBarcodeAndPasswordView)));
        }

        public ReleaseSolnovexOrderUsingBarcodeAndPasswordView()
            : base(null)
        {
        }

        #region IConfirmable Members

        public bool Confirm()
        {
            // An empty barcode wins over an empty password; if both are filled, the pending focus
            // target is left as it was, and the lookup below runs either way.
            if (string.IsNullOrEmpty(barcodeTextBox.Text))
                nextElementToFocus = barcodeTextBox;
            else if (string.IsNullOrEmpty(passwordTextBox.Text))
                nextElementToFocus = passwordTextBox;

            OrderViewState state = ViewNavigator.ViewState;
            UnitOfWork unitOfWork = state.UnitOfWork;

            Order order = DomainHelper.GetOrderByBarcodeAndSolnovexPassword(unitOfWork, barcodeTextBox.Text,
                passwordTextBox.Text);
            if (order != null)
            {
                // The processing step lives on the enclosing OrderView, so this view must be
                // placed inside one.
                OrderView orderView = WindowsUtils.FindAncestor<OrderView>(this);
                orderView.VerifyAndProcessSolnovexOrder(order);
            }
            else
                ViewUtils.ShowMessage(this, "S_Texts_CannotFindOrderUsingBarcodeAndPassword", MessageBoxButton.OK,
                    result => { }, null);
            // Every path returns false, whether or not an order was found.
            return false;
        }

        #endregion

        #region IView Members

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Confirm reads both boxes, so the template must supply these named parts before
            // Confirm runs.
            barcodeTextBox = (TextBox)GetTemplateChild("PART_BarcodeTextBox");
            passwordTextBox = (TextBox)GetTemplateChild("PART_PasswordTextBox");
        }

        public override void OnFocused()
        {
            try
            {
                // With no target recorded by Confirm, focus falls back to the barcode box.
                if (nextElementToFocus == null)
                    nextElementToFocus = barcodeTextBox;
                if (nextElementToFocus != null)
                {
                    nextElementToFocus.Focus();
                    nextElementToFocus = null;
                }
            }
            catch (Exception ex)
            {
                // Focus failures are logged and not rethrown.
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        #endregion
    }
}
