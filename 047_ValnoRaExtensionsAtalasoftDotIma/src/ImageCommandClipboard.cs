/*
 * Holds one shared list of image commands for copy and paste, reached through the static Current
 * instance. Copy keeps a shallow clone of a non-empty list, and Paste hands back a new clone or
 * null.
 */
using System.Collections;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    public sealed class ImageCommandClipboard
    {
        private ArrayList _commands = null;
        private ImageCommandClipboard()
        {
        }

        public void Copy(ArrayList commands)
        {
            // An empty list is ignored, so whatever was copied before stays.
            if (commands.Count > 0)
            {
                _commands = (ArrayList)commands.Clone();
            }
        }

        public ArrayList Paste()
        {
            return _commands == null ? null : (ArrayList)_commands.Clone();
        }

        public void Clear()
        {
            if (_commands != null)
            {
                // The list is emptied but kept, so a later Paste returns an empty list rather than
                // null.
                _commands.Clear();
            }
        }

        public static ImageCommandClipboard Current = new ImageCommandClipboard();
    }
}
