/*
 * A page item with no visual form: the constructor ignores its node, and both the designer
 * conversion and the WPF conversion return null.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy.Controls;
using System.Xml.Linq;

namespace ValnoRa.ZenmeNix.Flexy {
    public class FlexyLayoutArea:FlexyPageItem {
        public FlexyLayoutArea(FlexyPage parent, XElement node = null):base(parent) {
        }
        public override FlexyPageItemControl ToDesignerElement() {
            return null;
        }

        public override System.Windows.FrameworkElement ToWpfElement(System.Windows.Size renderSize, int dpiX, int dpiY) {
            return null;
        }
    }
}
