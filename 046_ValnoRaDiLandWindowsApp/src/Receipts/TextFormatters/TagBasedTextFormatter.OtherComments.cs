/*
 * Base for formatters that rewrite text by literal tag substitution. Subclasses register tag and
 * replacement pairs in AddTags, which the constructor calls; GetFormattedText then replaces every
 * occurrence of each registered tag in turn and returns the result.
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
            dictionary.Add(tag, string.Concat(values));
        }
    }
}
