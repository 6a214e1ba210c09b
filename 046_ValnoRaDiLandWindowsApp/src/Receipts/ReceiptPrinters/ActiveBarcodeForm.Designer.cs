namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    partial class ActiveBarcodeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveBarcodeForm));
            this.axBarcode = new AxBARCODELib.AxBarcode();
            ((System.ComponentModel.ISupportInitialize)(this.axBarcode)).BeginInit();
            this.SuspendLayout();
            // 
            // axBarcode
            // 
            this.axBarcode.Enabled = true;
            this.axBarcode.Location = new System.Drawing.Point(12, 12);
            this.axBarcode.Name = "axBarcode";
            this.axBarcode.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axBarcode.OcxState")));
            this.axBarcode.Size = new System.Drawing.Size(400, 400);
            this.axBarcode.TabIndex = 0;
            // 
            // ActiveBarcodeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(501, 475);
            this.Controls.Add(this.axBarcode);
            this.Name = "ActiveBarcodeForm";
            this.Text = "ActiveBarcodeForm";
            ((System.ComponentModel.ISupportInitialize)(this.axBarcode)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private AxBARCODELib.AxBarcode axBarcode;
    }
}
