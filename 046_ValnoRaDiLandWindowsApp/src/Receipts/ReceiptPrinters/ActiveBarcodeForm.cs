/*
 * Renders barcode images to PNG files through an ActiveX barcode control hosted on this form; each
 * ExportBarcode call sets the control's colour, type and text before saving.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BARCODELib;
using System.Drawing.Imaging;
using ValnoRa.DiLand.Library;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    public partial class ActiveBarcodeForm : Form
    {
        public ActiveBarcodeForm()
        {
            InitializeComponent();
        }

        public void ExportBarcode(TypeConstants type, string text, string pathOut, int width, int height)
        {
            axBarcode.BackColor = Color.White;
            axBarcode.Type = type;
            axBarcode.Text = text;
            axBarcode.ShowText = false;
            // Saves at the width and height passed in, not at the control's 400 by 400 size on the
            // form.
            axBarcode.SaveAsPNGBySize(pathOut, width, height);
        }
    }
}
