using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A plain colour as the background of pages.
    /// </summary>
    public class ProductColorBackground : ProductBackground
    {
        public ProductColorBackground(Session session)
            : base(session)
        { }

        [DomainField("S_Config_ProductBackground_Color", DomainFieldType.Color), Exportable]
        public string Color
        {
            get { return GetPropertyValue<string>("Color"); }
            set { SetPropertyValue("Color", value); }
        }

        public Brush ConvertColorToBrush()
        {
            return GetBrush(Color, Brushes.White);
        }

        public override FrameworkElement GetGraphic()
        {
            return new Border { Background = GetBrush(Color, Brushes.White) };
        }
    }
}
