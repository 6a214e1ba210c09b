/*
 * A page item holding a markup string, saved and restored through the Xaml attribute of an XML
 * node. It is displayed by a FlexyXamlControl created from the item, for both designer and WPF
 * output.
 */
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyXaml : FlexyPageItem
    {
        public FlexyXaml(FlexyPage parent = null, XElement node = null) : base(parent)
        {
            if (node != null) LoadFromNode(node);
        }

        public string Xaml { get; set; }

        /// <summary>
        /// The settings of the element the markup stands for, as JSON (038).
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// What the markup stands for, such as "FlexyMonth" (038).
        /// </summary>
        public string Tag { get; set; }

        public override bool HasContent()
        {
            // Reports content unconditionally, even when Xaml is empty.
            return true;
        }

        public override FlexyPageItemControl ToDesignerElement()
        { 
            return new FlexyXamlControl(this);
        }

        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        { 
            return new FlexyXamlControl(this);
        }

#region From/To Xml Node
        protected override void AddAttributes(XElement r)
        {
            // Only Type and Xaml are written; Json and Tag are not among the saved attributes
            // here.
            r.SetAttributeConvertedValue("Type", "Xaml");
            r.SetAttributeConvertedValue("Xaml", Xaml);
        }

        protected override void LoadAttributes(XElement node)
        {
            base.LoadAttributes(node);
            // A missing Xaml attribute leaves an empty string rather than null.
            Xaml = node.GetAttributeValueOrDefault("Xaml", string.Empty);
        }
#endregion
    }
}
