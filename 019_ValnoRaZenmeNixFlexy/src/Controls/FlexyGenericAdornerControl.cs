/*
 * Adorner for generic page items that adds no behaviour of its own: it registers its own default
 * style key and passes the edit mode to the base adorner, which supplies every thumb, button and
 * drag handler.
 */
using System.Windows;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    /// <summary>
    /// Reprezinta adornerul pentru un element <see cref="FlexyGenericControl"/>
    /// </summary>
    public class FlexyGenericAdornerControl : FlexyPageItemAdornerControl
    {
        #region Constructors

        static FlexyGenericAdornerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyGenericAdornerControl), new FrameworkPropertyMetadata(typeof(FlexyGenericAdornerControl)));
        }

        public FlexyGenericAdornerControl(FlexyEditPageMode editPageMode) : base(editPageMode)
        {

        }

        #endregion Constructors
    }
}
