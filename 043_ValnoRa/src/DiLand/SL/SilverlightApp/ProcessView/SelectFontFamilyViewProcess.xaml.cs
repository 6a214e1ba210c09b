/*
 * Builds a font picker list from a collection of font families and lets the caller read back the
 * chosen family and, when one was loaded, its embedded font source. Each list entry is a TextBlock
 * whose FontFamily and Tag carry the result of loading, and both selection properties read those
 * back. TrySelectDefault preselects an entry by source name, and Confirm always accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    /// <summary>
    /// Select font family view to use with windows style
    /// </summary>
    public partial class SelectFontFamilyViewProcess : UserControl, IConfirmable
    {
        #region Ctor

        /// <summary>
        /// Creates new instance of <see cref="SelectFontFamilyViewProcess"/>.
        /// </summary>
        /// <param name="fonts">Font families to provide selection for.</param>
        public SelectFontFamilyViewProcess(ICollection<FontFamily> fonts)
        {
            this.InitializeComponent();

            List<FontInfo> values = new List<FontInfo>();

            foreach (var font in fonts)
            {
                var fontName = font.Source;

                // Sources starting with "." are skipped entirely, so they never appear in the list
                // box.
                if (fontName.StartsWith("."))
                {
                    continue;
                }

                // The display name keeps only the text after the first "#". For example,
                // "fonts/a.ttf#Arial" becomes "Arial", and a source without "#" is used unchanged.
                int poundIndex = font.Source.IndexOf("#");
                if (poundIndex != -1)
                {
                    fontName = fontName.Remove(0, poundIndex + 1);
                }

                var fontInfo = new FontInfo { 
                    FontSource = font.Source, 
                    DisplayName = fontName,
                    FontFamily = font 
                };
                values.Add(fontInfo);

                // The entry shows the full source string, not the trimmed display name, and keeps
                // the original family as its DataContext.
                var textBlock = new TextBlock
                {
                    Padding = new Thickness(3),
                    Text = font.Source,
                    FontFamily = font,
                    DataContext = font
                };

                // Looks for a file named after the source plus ".ttf". When it exists, the loaded
                // FontSource is stored in Tag and its family replaces the original one for both
                // display and SelectedFontFamily.
                var fontFile = DiLandRepository.Current.EmbeddedFontsDirectory.GetChildFile(font.Source+".ttf");
                if (fontFile.Exists)
                {
                    using (Stream stream = File.OpenRead(fontFile.FullName))
                    {
                        var fontSource = new FontSource(stream);
                        textBlock.Tag = fontSource;
                        textBlock.FontFamily = fontSource.FontFamily;
                    }
                }
                FontsListBox.Items.Add(textBlock);
            }
        }

        #endregion

        /// <summary>
        /// Gets currently selected <see cref="FontFamily"/>.
        /// </summary>
        public FontFamily SelectedFontFamily
        {
            get
            {
                // With no selection (index -1), this returns null instead of casting a missing
                // item.
                if (this.FontsListBox.SelectedIndex < 0)
                    return null;

                var data = (TextBlock)this.FontsListBox.SelectedItem;
                return data.FontFamily;
            }
        }

        public FontSource SelectedFontSource
        {
            get
            {
                if (this.FontsListBox.SelectedIndex < 0)
                    return null;

                var data = (TextBlock)this.FontsListBox.SelectedItem;
                // This is null for entries with no matching .ttf file, since Tag is only set in
                // that case.
                return data.Tag as FontSource;
            }
        }

        #region IConfirmable Members

        public bool Confirm() { return true; }

        #endregion

        public void TrySelectDefault(string fontName)
        {
            // Matches against each entry's current FontFamily.Source, ignoring case, and the first
            // match wins. If nothing matches, the selection is left as it was.
            foreach (TextBlock item in FontsListBox.Items)
            {
                if (String.Equals(item.FontFamily.Source, fontName, StringComparison.OrdinalIgnoreCase))
                {
                    this.FontsListBox.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Pairs a font family with its full source string and its trimmed display name.
        /// </summary>
        public class FontInfo
        {
            public string DisplayName { get; set; }
            public FontFamily FontFamily { get; set; }
            public string FontSource { get; set; }
        }
    }
}
