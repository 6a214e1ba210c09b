/*
 * A prompt dialog whose constructor builds a label, a text box and OK/Cancel buttons in code and
 * stacks them vertically with one font-height of spacing. It then resizes the client height to fit
 * them. The buttons set the form's DialogResult, and InputText reads the typed text afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

using ValnoRa.Common.Windows;

namespace ValnoRa.Common.Windows.Forms
{
    public class InputBox : Form
    {
        private TextBox txtInput;

        public InputBox(string title, string prompt)
            : this(title, prompt, false)
        {
        }

        private void InitializeComponent()
        {
            // InputBox
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(344, 266);
            this.Name = "InputBox";

        }

        public InputBox(string title, string prompt, bool password)
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = title;
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            // When another form is active, the dialog is offset from that form by the
            // caption-button size plus the frame-border size.
            if (ActiveForm != null)
                this.Location = ActiveForm.Location +
                                (System.Windows.Forms.SystemInformation.CaptionButtonSize + System.Windows.Forms.SystemInformation.FrameBorderSize);

            // This sets ClientSize to 344x266. With a Font.Height of 13, the label and box widths
            // computed below are 344 - 26 = 318.
            InitializeComponent();

            Label lblPrompt = new Label();
            lblPrompt.Parent = this;
            lblPrompt.Text = prompt;
            lblPrompt.Location = new Point(Font.Height, Font.Height);
            lblPrompt.Width = ClientSize.Width - 2 * Font.Height;

            txtInput = new TextBox();
            txtInput.Parent = this;
            txtInput.Location = new Point(Font.Height, lblPrompt.Bottom + Font.Height);
            txtInput.Width = ClientSize.Width - 2 * Font.Height;

            if (password)
            {
                // Only the display is masked. InputText still returns the actual characters typed.
                this.txtInput.PasswordChar = '*';
            }

            Button btnOk = new Button();
            Button btnCancel = new Button();

            btnOk.Text = "OK";
            btnCancel.Text = "Annulla";

            btnOk.Parent = this;
            btnCancel.Parent = this;

            // Centres the pair. With 75-wide buttons and a Font.Height of 13: 172 - 163/2 = 172 -
            // 81 = 91.
            btnOk.Location = new Point(ClientSize.Width / 2 - (btnOk.Width + btnCancel.Width + Font.Height) / 2, txtInput.Bottom + Font.Height);
            btnCancel.Location = new Point(btnOk.Right + Font.Height, btnOk.Top);
            btnOk.DialogResult = DialogResult.OK;
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // The four font-height gaps are top, label-to-box, box-to-buttons and bottom. The
            // width stays unchanged.
            ClientSize = new Size(ClientSize.Width,
                4 * Font.Height + lblPrompt.Height + txtInput.Height + btnOk.Height);
        }

        public string InputText
        {
            get { return txtInput.Text; }
        }
    }

}
