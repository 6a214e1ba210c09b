/*
 * Builds a WPF RoutedCommand from a name and an owner type, and adds a key gesture only when one
 * is passed, so callers may leave it out.
 */
using System;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Commands
{
    public static class CommandUtils
    {
        public static RoutedCommand CreateCommand(string name, Type ownerType, KeyGesture inputGesture = null)
        {
            RoutedCommand res = new RoutedCommand(name, ownerType);

            if (inputGesture != null)
                res.InputGestures.Add(inputGesture);

            return res;
        }
    }
}
