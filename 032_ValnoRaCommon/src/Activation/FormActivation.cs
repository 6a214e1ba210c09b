using System;
using System.Drawing;
using System.Windows.Forms;

using ValnoRa.Common.Windows.Forms;

namespace ValnoRa.Common.Activation
{
	/// <summary>
	/// Activation dialog: shows the customer code, takes the activation code and, when allowed,
	/// offers the demo. Closed in any other way, its result stays NonActivated.
	/// </summary>
	public class FormActivation : Form
	{
		private LicenseActivator activator;
		private ActivationResult activationResult = new ActivationResult( ActivationResultType.NonActivated );
		private TextBox txtActivationCode;

		public FormActivation( LicenseActivator activator, bool demo, ActivationResult prevActivationResult )
		{
			this.activator = activator;
			this.Text = Application.ProductName;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size( 360, 160 );

			string customerCode;
			try
			{
				customerCode = activator.GetCustomerCode();
			}
			catch ( Exception ex )
			{
				// Without the licensing library no code can be shown; the demo stays selectable.
				customerCode = ex.Message;
			}

			Label lblCustomerCode = new Label();
			lblCustomerCode.Parent = this;
			lblCustomerCode.Text = "Codice cliente:";
			lblCustomerCode.Location = new Point( 12, 12 );
			TextBox txtCustomerCode = new TextBox();
			txtCustomerCode.Parent = this;
			txtCustomerCode.ReadOnly = true;
			txtCustomerCode.Text = customerCode;
			txtCustomerCode.Bounds = new Rectangle( 130, 10, 218, 20 );

			Label lblActivationCode = new Label();
			lblActivationCode.Parent = this;
			lblActivationCode.Text = "Codice di attivazione:";
			lblActivationCode.Location = new Point( 12, 52 );
			lblActivationCode.AutoSize = true;
			txtActivationCode = new TextBox();
			txtActivationCode.Parent = this;
			txtActivationCode.Text = prevActivationResult.ActivationCode;
			txtActivationCode.Bounds = new Rectangle( 130, 50, 218, 20 );

			Button btnActivate = new Button();
			btnActivate.Parent = this;
			btnActivate.Text = "Attiva";
			btnActivate.Location = new Point( 111, 120 );
			btnActivate.Click += new EventHandler( btnActivate_Click );

			Button btnDemo = new Button();
			btnDemo.Parent = this;
			btnDemo.Text = "Demo";
			btnDemo.Location = new Point( 192, 120 );
			btnDemo.Enabled = demo;
			btnDemo.Click += new EventHandler( btnDemo_Click );

			Button btnCancel = new Button();
			btnCancel.Parent = this;
			btnCancel.Text = "Annulla";
			btnCancel.Location = new Point( 273, 120 );
			btnCancel.DialogResult = DialogResult.Cancel;

			AcceptButton = btnActivate;
			CancelButton = btnCancel;
		}

		public ActivationResult ActivationResult
		{
			get{ return activationResult; }
		}

		private void btnActivate_Click( object sender, EventArgs e )
		{
			try
			{
				// Activate writes the licence file before checking it; the caller restores the old
				// file when the dialog ends NonActivated.
				int value = activator.Activate( txtActivationCode.Text.Trim() );
				if ( value >= 0 )
				{
					activationResult = new ActivationResult( ActivationResultType.Activated, value, activator.GetCustomerCode(), activator.GetActivationCode() );
					DialogResult = DialogResult.OK;
				}
				else
				{
					Alert.ShowError( "Codice di attivazione non valido." );
				}
			}
			catch ( Exception ex )
			{
				Alert.ShowException( ex );
			}
		}

		private void btnDemo_Click( object sender, EventArgs e )
		{
			activationResult = new ActivationResult( ActivationResultType.Demo );
			DialogResult = DialogResult.OK;
		}
	}
}
