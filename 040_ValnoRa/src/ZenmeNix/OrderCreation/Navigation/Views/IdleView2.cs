using System.Media;
using System.Windows;
using System.Windows.Media.Animation;
using ValnoRa.ZenmeNix.Library.Progress;
using ValnoRa.ZenmeNix.Library.Menu;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.Classes;
using ValnoRa.ZenmeNix.WindowsApp.Behaviours;
using System.Timers;
using Elvozo.PowerToys.Assimp;
using System.Windows.Controls.Primitives;
namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.Views {
    public class IdleView2 : OrderViewBase
    {
        static IdleView2()
        {
            // Keys the default style to this type, so WPF applies the theme style defined for
            // IdleView2 rather than the base view's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdleView2), new FrameworkPropertyMetadata(typeof(IdleView2)));
        }
        public IdleView2() : base(null)
        {
            
        }

       
    }
}
