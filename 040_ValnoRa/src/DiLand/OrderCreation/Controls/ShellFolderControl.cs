/*
 * A lookless WPF control whose whole appearance comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public class ShellFolderControl : Control
    {
        static ShellFolderControl()
        {
            // Without this override WPF would use the base Control's default style and not apply
            // this control's template.
            ShellFolderControl.DefaultStyleKeyProperty.OverrideMetadata(typeof(ShellFolderControl), new FrameworkPropertyMetadata(typeof(ShellFolderControl)));
        }

        public ShellFolderControl()
        { }
    }
}
