/*
 * Captures a handwritten signature on an ink canvas. Clear is registered as a command and empties
 * the strokes. Confirm rejects an empty canvas with a message, and SignaturePoints flattens all
 * strokes into one point list.
 */
namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SignatureProcessView : UserControl, IConfirmable
    {
        private readonly CommandRegistry registry;

        public SignatureProcessView()
        {
            InitializeComponent();
            registry = new CommandRegistry(this);

            registry.Register("Clear", Clear);
        }

        public void Clear()
        {
            SignatureInkCanvas.Strokes.Clear();
        }

        public bool Confirm()
        {
            // Any single stroke passes, however short.
            if (SignatureInkCanvas.Strokes.Count == 0)
            {
                ViewUtils.ShowMessage(this, "S_Views_EndUserSignature_EmptySignature");
                return false;
            }

            return true;
        }

        public List<Point> SignaturePoints
        {
            // Stroke boundaries are lost: strokes of 10 and 15 points give 25 points in stroke
            // order, with no marker between them.
            get { return SignatureInkCanvas.Strokes.SelectMany(x => x.StylusPoints).Select(x => x.ToPoint()).ToList(); }
        }
    }
}
