/*
 * Defines a WPF control that derives from OrderViewBase, is styled by a default style of its own,
 * and is built by passing null to the base constructor.
 */
using System.Media;
using System.Windows;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Controls.Primitives;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    public class IdleView2 : OrderViewBase
    {
        static IdleView2()
        {
            // Without this override, WPF would look up the base class's default style instead of a
            // style keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdleView2), new FrameworkPropertyMetadata(typeof(IdleView2)));
        }
        public IdleView2() : base(null)
        {
            
        }

       
    }
}
