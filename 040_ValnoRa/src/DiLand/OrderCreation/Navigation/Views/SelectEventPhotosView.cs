/*
 * Declares a templated control with its own default style and no logic of its own, so everything
 * it shows comes from that style's template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SelectEventPhotosView : Control
    {        
        static SelectEventPhotosView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectEventPhotosView), new FrameworkPropertyMetadata(typeof(SelectEventPhotosView)));
        }

        public SelectEventPhotosView()
        {
            
        }

    }
}
