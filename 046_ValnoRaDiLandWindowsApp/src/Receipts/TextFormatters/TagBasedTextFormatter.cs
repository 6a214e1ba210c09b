/*
 * Abstract formatter that turns placeholder tags into replacement strings. The table is built once
 * per instance by the subclass's AddTags and applied on every format call.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters
{
    internal abstract class TagBasedTextFormatter : ITextFormatter
    {
        protected abstract void AddTags();

        private Dictionary<string, string> dictionary = new Dictionary<string, string>();

        public TagBasedTextFormatter()
        {
            AddTags();
        }

        public string GetFormattedText(string text)
        {
            foreach (var item in dictionary)
            {
                text = text.Replace(item.Key, item.Value);

            }
            return text;
        }

        protected void AddTag(string tag, params object[] values)
        {
            // string.Concat joins the values' string forms, so a list of chars becomes one string
            // of those characters. A duplicate tag throws ArgumentException.
            dictionary.Add(tag, string.Concat(values));
        }
    }
}
