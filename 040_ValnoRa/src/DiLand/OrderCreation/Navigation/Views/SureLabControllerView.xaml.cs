/*
 * A templated view that adds no behaviour to `DataOrderViewBase`. Its static constructor makes WPF
 * look up a default style keyed by this type, so its look comes entirely from that theme style.
 */
using System.Windows;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SureLabControllerView : DataOrderViewBase
    {
        static SureLabControllerView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SureLabControllerView), 
                new FrameworkPropertyMetadata(typeof(SureLabControllerView)));
        }

        public SureLabControllerView()
        {
        }

    }
}
