/*
 * Displays a fixed-size, topmost dialog centered on screen, whose single bold label fills the
 * window, with no control box or taskbar button.
 */
namespace ValnoRa.DiLand.Starter
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	public class FormUpdating : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label;
		private System.ComponentModel.Container components = null;

		public FormUpdating()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Nothing here assigns components, so it stays null and the label is disposed by the
			// base form along with its other controls.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label.Location = new System.Drawing.Point(0, 0);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(444, 74);
			this.label.TabIndex = 0;
			this.label.Text = "Aggiornamento del software in corso...";
			this.label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormUpdating
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(444, 74);
			this.ControlBox = false;
			this.Controls.Add(this.label);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormUpdating";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
