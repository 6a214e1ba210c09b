using System;
using System.Windows.Controls;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// A page shown for editing: it tells its owner when the page must be drawn again, laid out
    /// again, freed from its layout, or dragged out.
    /// </summary>
    public class PageControl : ContentControl
    {
        public event EventHandler AutoLayoutRequired;

        public event EventHandler FreeLayout;

        public event EventHandler GoingOut;

        public event EventHandler UpdateRequired;

        public void OnAutoLayoutRequired()
        {
            var handler = this.AutoLayoutRequired;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
