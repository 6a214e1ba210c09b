/*
 * A page item control that renders a stored XAML string. The template's PART_Container border
 * receives the parsed element, and converting back yields a new FlexyXaml with the same markup.
 * The control cannot be edited, opens no context menu and offers no adorner.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyXamlControl : FlexyPageItemControl
    {
        private readonly FlexyXaml fXaml;
        private Border container;

        public FlexyXamlControl(FlexyXaml fXaml) : base(fXaml)
        {
            DefaultStyleKey = typeof(FlexyXamlControl);
            this.fXaml = fXaml;
        }

        public override bool CanEdit()
        {
            return false;
        }

        public override bool CanOpenContextMenu()
        {
            return false;
        }

        /// <summary>
        /// No adorner is offered in any edit mode.
        /// </summary>
        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            return null;
        }

        public override bool HasContent()
        {
            // Always reports content, whatever the markup holds.
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            container = GetTemplateChild("PART_Container") as Border;
            // The markup is parsed again each time the template is applied, so each re-templating
            // builds a fresh element tree.
            container.Child = XamlUtils.ConvertStringToObject<FrameworkElement>(fXaml.Xaml);
        }

        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            return new FlexyXaml(parent)
            {
                Xaml = fXaml.Xaml
            };
        }
    }
}
