using System;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public class EditObjectPropertiesAction:NameValue<string,Action<DependencyObject>>
    {
        /// <summary>
        /// Defaults to always visible, so actions built with the two-argument constructor are shown
        /// unconditionally.
        /// </summary>
        private readonly Func<bool> isVisible = () =>
        {
            return true;
        };

        public EditObjectPropertiesAction(string name, Action<DependencyObject> value) : base(name, value) { }

        public EditObjectPropertiesAction(Func<bool> isVisible, string name, Action<DependencyObject> value) : base(name, value)
        {
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Invokes the delegate on every read instead of caching it, so the result can change
        /// between reads.
        /// </summary>
        public bool IsVisible { get { return isVisible(); } }
    }
}
