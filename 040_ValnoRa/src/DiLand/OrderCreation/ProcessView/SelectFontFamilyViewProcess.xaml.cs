/*
 * Fills a list box with a leading "default" entry backed by Arial. It then adds each font family
 * from the given collection whose first name is new and that has a normal-style glyph typeface.
 * SelectedFontFamily returns null for that default entry, TrySelectDefault selects an entry by
 * display name, and Confirm always accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for SelectFontFamilyViewProcess.xaml
    /// </summary>
    public partial class SelectFontFamilyViewProcess : UserControl, IConfirmable
    {
        public SelectFontFamilyViewProcess(ICollection<FontFamily> fonts)
        {
            this.InitializeComponent();
            // This entry takes index 0. SelectedFontFamily treats index 0 as no choice, so this
            // Arial family is never returned.
            this.FontsListBox.Items.Add(new FontInfo { Name = Base.Lang.LocManager.GetString("S_Texts_Default"), FontFamily = new FontFamily("Arial") });
            // Holds lowercased names, so duplicates are skipped case-insensitively: with "Arial"
            // and "ARIAL", only the first is considered.
            HashSet<string> found = new HashSet<string>();
            foreach(FontFamily ff in fonts)
            {
                try
                {
                    // Uses only the first localized family name; an empty name collection throws,
                    // and the catch logs it.
                    string name = ff.FamilyNames.First().Value;
                    if(found.Contains(name.ToLowerInvariant()))
                    {
                        continue;
                    }
                    // The name is recorded before the glyph check, so if the first family with
                    // this name has no glyph typeface, a later family with the same name is not
                    // tried.
                    found.Add(name.ToLowerInvariant());
                    FontInfo fi = new FontInfo { Name = name, FontFamily = ff };
                    Typeface typeFace = new Typeface(ff, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    GlyphTypeface glyphTypeface;
                    if(typeFace.TryGetGlyphTypeface(out glyphTypeface))
                    {
                        this.FontsListBox.Items.Add(fi);
                    }
                }
                catch(Exception ex)
                {
                    DiLandApp.Core.Logger.Error("SelectFontFamilyViewProcess", ex);
                }

            }
        }

        public FontFamily SelectedFontFamily
        {
            get
            {
                // Index -1 (nothing selected) and index 0 (the default entry) both give null.
                if(this.FontsListBox.SelectedIndex <= 0)
                {
                    return null;
                }
                FontInfo info = (FontInfo)this.FontsListBox.SelectedItem;
                return info.FontFamily;
            }
        }

        public bool Confirm()
        {
            return true;
        }
        /// <summary>
        /// Compares display names without regard to case, so the localized default name can also
        /// match. With no match, the selection is left unchanged.
        /// </summary>
        public void TrySelectDefault(string fontName)
        {
            foreach(FontInfo item in this.FontsListBox.Items)
            {
                if(string.Equals(item.Name, fontName, StringComparison.OrdinalIgnoreCase))
                {
                    this.FontsListBox.SelectedItem = item;
                    break;
                }
            }
        }
        class FontInfo
        {
            public FontFamily FontFamily { get; set; }
            public string Name { get; set; }
        }
    }
}
