/*
 * Declares a templated order page control that looks up its default style by its own type.
 */
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public class OrderPageControl : Control
    {
        static OrderPageControl() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OrderPageControl), new FrameworkPropertyMetadata(typeof(OrderPageControl)));
        }
    }
}
