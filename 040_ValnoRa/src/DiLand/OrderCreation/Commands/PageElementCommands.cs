/*
 * Declares the shared routed commands for page elements, grouped as z-ordering, image editing and
 * text editing, each created once as a static field through CommandUtils.CreateCommand. Each
 * command's name string matches its field name, and every command is owned by PageElementCommands.
 * Because the fields are static and readonly, every element and binding that refers to a command
 * uses the same instance, and routed command bindings match on that instance.
 */
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Commands
{
    public static class PageElementCommands
    {
        #region Z-order
        /// <summary>
        /// No gesture argument is passed here or below, so none of these commands carries a
        /// keyboard shortcut of its own.
        /// </summary>
        public static readonly RoutedCommand BringToFront = CommandUtils.CreateCommand("BringToFront", typeof(PageElementCommands));
        public static readonly RoutedCommand SendToBack = CommandUtils.CreateCommand("SendToBack", typeof(PageElementCommands));
        #endregion

        #region Images edit commands
        /// <summary>
        /// Image commands follow the same pattern: the name string given to CreateCommand is copied
        /// from the field name.
        /// </summary>
        public static readonly RoutedCommand ToggleStretch = CommandUtils.CreateCommand("ToggleStretch", typeof(PageElementCommands));
        public static readonly RoutedCommand SetAsBackground = CommandUtils.CreateCommand("SetAsBackground", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeArea = CommandUtils.CreateCommand("ChangeArea", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeAngle = CommandUtils.CreateCommand("ChangeAngle", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeCropAngle = CommandUtils.CreateCommand("ChangeCropAngle", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeOpacity = CommandUtils.CreateCommand("ChangeOpacity", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeCrop = CommandUtils.CreateCommand("ChangeCrop", typeof(PageElementCommands));
        #endregion

        #region Text edit commands
        /// <summary>
        /// Text commands are created the same way, so adding a command needs only a new field with
        /// a name and this owner type.
        /// </summary>
        public static readonly RoutedCommand ChangeText = CommandUtils.CreateCommand("ChangeText", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeFontSize = CommandUtils.CreateCommand("ChangeFontSize", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeFontFamily = CommandUtils.CreateCommand("ChangeFontFamily", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeHorizontalTextAlignment = CommandUtils.CreateCommand("ChangeHorizontalTextAlignment", typeof(PageElementCommands));
        public static readonly RoutedCommand ChangeVerticalTextAlignment = CommandUtils.CreateCommand("ChangeVerticalTextAlignment", typeof(PageElementCommands));
        #endregion
    }
}
