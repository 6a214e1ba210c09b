/*
 * Defines plain data classes for catalogue rows (calendar styles, flexy backgrounds, graphics,
 * layouts, themes, format info and graphic pages) and a helper that gives each page of an order
 * line a background. Layout rows hold a JSON string in Data, which ParseData turns into
 * LanrenexFlexyLayoutData with image and text boxes. DalvoVikHelper.AddBackgrounds takes
 * backgrounds from the order line's graphic, or from its theme when the graphic yields none. It
 * then walks the pages, asks the product for each page's template, and narrows the backgrounds
 * with SearchBackgrounds. It cycles through the narrowed list, starting over at its first entry
 * when the template's background type changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using ValnoRa.ZenmeNix.Flexy;
using DevExpress.Xpo;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using System.ServiceModel;
using System.Windows;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
    #region Table classes

    /// <summary>
    /// Base of the row classes, giving each of them LastUpdate and UniqueID.
    /// </summary>
    public class LanrenexTableBase
    {
        #region properties

        public DateTime LastUpdate { get; set; }
        public int UniqueID { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes of str as uppercase hex, so every result is 32
        /// characters long.
        /// </summary>
        private string Hash(string str)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // A null input is hashed the same way as an empty string instead of failing in
                // GetBytes.
                str = str ?? String.Empty;
                var result = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                var strBuilder = new StringBuilder();
                foreach (var c in result)
                {
                    // "X2" writes each byte as two uppercase hex digits, so byte 10 becomes "0A"
                    // and the 16-byte digest gives 32 characters.
                    strBuilder.Append(c.ToString("X2"));
                }
                return strBuilder.ToString();
            }
        }

        #endregion
    }

    public class LanrenexCalendarStyle : LanrenexTableBase
    {
        public int CalendarStyleID { get; set; }
        public string Data { get; set; }
        public string DescriptionShort { get; set; }
        public int NumItems { get; set; }
        public int Position { get; set; }
        public string PreviewImage { get; set; }
        public int StyleType { get; set; }
    }

    public class LanrenexFlexyBackground : LanrenexTableBase
    {
        public int BackgroundID { get; set; }
        public int BackgroundType { get; set; }
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public int Image { get; set; }
        public int Position { get; set; }
        public int Ratio { get; set; }

        public override string ToString()
        {

            // For DescriptionShort "Blue", BackgroundType 2 and Ratio 1 this gives "Blue-2-1".
            return DescriptionShort + "-" + BackgroundType + "-" + Ratio;

        }

    }

    public class LanrenexFlexyGraphic : LanrenexTableBase
    {
        /// <summary>
        /// AddBackgrounds passes this list to List.AddRange, which throws on null, so a graphic it
        /// fetches needs a non-null list here.
        /// </summary>
        public List<LanrenexFlexyBackground> Backgrounds { get; set; }
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public string Details { get; set; }
        public int GraphicID { get; set; }
        public int Position { get; set; }
    }

    public class LanrenexFlexyGraphicBackground : LanrenexTableBase
    {
        public int BackgroundID { get; set; }
        public int GraphicID { get; set; }
    }

    public class LanrenexFlexyLayout : LanrenexTableBase
    {
        public string Data { get; set; }
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public int LayoutID { get; set; }
        public int LayoutType { get; set; }
        public int NumImages { get; set; }
        public int Position { get; set; }
        public int Ratio { get; set; }

        /// <summary>
        /// Returns a fresh object whose Images and Texts are null when Data is null or empty.
        /// Otherwise it uses Json.NET, which throws on malformed JSON.
        /// </summary>
        public LanrenexFlexyLayoutData ParseData()
        {

            if (String.IsNullOrEmpty(this.Data))
            {
                return new LanrenexFlexyLayoutData();
            }

            return JsonConvert.DeserializeObject<LanrenexFlexyLayoutData>(this.Data);

        }

        public override string ToString()
        {
            // Data is parsed on every call, so ToString costs a JSON deserialization.
            LanrenexFlexyLayoutData _myInternalDataObject = this.ParseData();

            if (_myInternalDataObject.Images != null) { 
                // For LayoutID 5, LayoutType 1, Ratio 2 and three images this gives "ID:5, T:1,
                // R:2, II:3".
                return "ID:" + this.LayoutID + ", T:" + this.LayoutType + ", R:" + this.Ratio + ", II:" + this.ParseData().Images.Count;
            } else 
            
            {
                // A layout without an "images" array reports II:0 rather than failing on a null
                // list.
                return "ID:" + this.LayoutID + ", T:" + this.LayoutType + ", R:" + this.Ratio + ", II:" + "0";
            }
        }


    }

    /// <summary>
    /// Mirrors the JSON stored in LanrenexFlexyLayout.Data; the property names come from the
    /// JsonProperty keys, not the C# names.
    /// </summary>
    public class LanrenexFlexyLayoutData
    {
        /// <summary>
        /// Either list stays null when its key is absent from the JSON.
        /// </summary>
        [JsonProperty("images")]
        public List<LanrenexFlexyLayoutDataImage> Images { get; set; }

        [JsonProperty("texts")]
        public List<LanrenexFlexyLayoutDataText> Texts { get; set; }
    }

    public class LanrenexFlexyLayoutDataImage
    {
        /// <summary>
        /// The one-letter keys map h to Height, w to Width, l (left) to X and t (top) to Y.
        /// </summary>
        [JsonProperty("h")]
        public int Height { get; set; }

        [JsonProperty("w")]
        public int Width { get; set; }

        [JsonProperty("l")]
        public int X { get; set; }

        [JsonProperty("t")]
        public int Y { get; set; }
    }

    public class LanrenexFlexyLayoutDataText
    {
        [JsonProperty("MyAlignment")]
        public string Alignment { get; set; }

        /// <summary>
        /// Bold and Italic are read as integers, not JSON booleans.
        /// </summary>
        [JsonProperty("MyFontBold")]
        public int Bold { get; set; }

        [JsonProperty("MyFontColor")]
        public string FontColor { get; set; }

        [JsonProperty("MyFontFamily")]
        public string FontFamily { get; set; }

        [JsonProperty("MyFontSize")]
        public int FontSize { get; set; }

        /// <summary>
        /// Size and position keys are lowercase "my..." while the font keys use "My...", so both
        /// spellings must match the stored JSON.
        /// </summary>
        [JsonProperty("myheight")]
        public int Height { get; set; }

        [JsonProperty("MyFontItalic")]
        public int Italic { get; set; }

        [JsonProperty("MyRotation")]
        public int Rotation { get; set; }

        [JsonProperty("MyText")]
        public string Text { get; set; }

        [JsonProperty("mywidth")]
        public int Width { get; set; }

        [JsonProperty("myleft")]
        public int X { get; set; }

        [JsonProperty("mytop")]
        public int Y { get; set; }
    }

    public class LanrenexFlexyTheme : LanrenexTableBase
    {
        /// <summary>
        /// AddBackgrounds uses these only when the order line's graphic supplies none.
        /// </summary>
        public List<LanrenexFlexyBackground> Backgrounds { get; set; }
        public string DefaultStyle { get; set; }
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public bool Enabled { get; set; }
        public List<LanrenexFlexyGraphic> Graphics { get; set; }
        public int Image { get; set; }
        public int Position { get; set; }
        public int ThemeID { get; set; }
    }

    public class LanrenexFlexyThemeBackground : LanrenexTableBase
    {
        public int BackgroundID { get; set; }
        public int ThemeID { get; set; }
    }

    public class LanrenexFlexyThemeGraphic : LanrenexTableBase
    {
        public int GraphicID { get; set; }
        public int ThemeID { get; set; }
    }

    public class LanrenexFlexyThemeWorkflow : LanrenexTableBase
    {
        public int ThemeID { get; set; }
        public int WorkflowID { get; set; }
    }

    public class LanrenexFormatInfo : LanrenexTableBase
    {
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public int FormatInfoID { get; set; }
        public string Language { get; set; }
        public string Metrics { get; set; }
        public string LanrenexFormat { get; set; }
    }

    public class LanrenexGraphic : LanrenexTableBase
    {
        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }
        public int GraphicID { get; set; }
        public string HighResUrl { get; set; }
        public int Image { get; set; }
        public string PageNumber { get; set; }
        public List<LanrenexGraphicPage> Pages { get; set; }
        public int Position { get; set; }
        public string Ratio { get; set; }
        public int ThemeID { get; set; }

        public override string ToString()
        {

            return DescriptionShort + "-" + Ratio;

        }
    }

    public class LanrenexGraphicPage : LanrenexTableBase
    {
        public int Background { get; set; }
        public int GraphicID { get; set; }
        public bool LastPage { get; set; }
        public int Mask { get; set; }
        public string MaskRect { get; set; }
        public string MoreInfo { get; set; }
        public int PageID { get; set; }
        public int Position { get; set; }
        public string TextAlign { get; set; }
        public string TextFont { get; set; }
        public string TextFontColor { get; set; }
        public int TextFontDim { get; set; }
        public int TextHeight { get; set; }
        public int TextPosX { get; set; }
        public int TextPosY { get; set; }
        public int TextWidth { get; set; }
        /// <summary>
        /// Property name kept as spelled, since callers and any mapping refer to it by this name.
        /// </summary>
        public string Trasparent { get; set; }
        public int WidthHighRes { get; set; }
    }

    #endregion

    public static class DalvoVikHelper
    {
        /// <summary>
        /// Sets page.Background on the pages in enumeration order. Pages keep their existing
        /// backgrounds when no backgrounds are found.
        /// </summary>
        public static void AddBackgrounds(OrderLine orderLine, ICollection<FlexyPage> pages)
        {
            var product = orderLine.Product;
            var p = DiLandRepository.Current.DalvoVik;
            List<LanrenexFlexyBackground> backgrounds = new List<LanrenexFlexyBackground>();

            // A graphic takes precedence over the theme; an ID of zero or less means none is set.
            if (orderLine.LanrenexFlexyGraphicID > 0)
            {
                var graphic = p.GetFlexyGraphicByID(orderLine.LanrenexFlexyGraphicID);
                if (graphic != null)
                {
                    backgrounds.AddRange(graphic.Backgrounds);
                }
            }

            // The theme is consulted only when the graphic path added nothing, so backgrounds
            // never come from both.
            if (backgrounds.Count == 0 && orderLine.LanrenexFlexyThemeID > 0)
            {
                var theme = p.GetFlexyThemeByID(orderLine.LanrenexFlexyThemeID);
                if (theme != null)
                {
                    backgrounds.AddRange(theme.Backgrounds);
                }
            }

            // With no candidates the pages are left untouched.
            if (backgrounds.Count == 0)
            {
                return;
            }

            int index = 0;

            //Search first backgrounds with right background type
            DalvoVikBackgroundType previousBackgroundType = DalvoVikBackgroundType.FlexyBookCover;
            // Always true here, because the empty case returned above.
            if (backgrounds.Count > 0)
            {
                var pageOffset = 0;
                foreach (FlexyPage page in pages)
                {
                    // The template is chosen by zero-based page offset and the total page count,
                    // so its type and ratio can differ from page to page.
                    var templatePage = product.GetTemplatePageByPosition(pageOffset, pages.Count);
                    // This is never empty: when all four filters fail, SearchBackgrounds returns
                    // the whole non-empty list, so indexing below cannot go out of range.
                    var availableBackgrounds = SearchBackgrounds(backgrounds, templatePage.DalvoVikBackgroundType, templatePage.DalvoVikRatio);
                    // A new background type restarts the cycle at its first background. The
                    // initial FlexyBookCover makes a first cover page simply start at index 0.
                    if (previousBackgroundType != templatePage.DalvoVikBackgroundType)
                    {
                        previousBackgroundType = templatePage.DalvoVikBackgroundType;
                        index = 0;
                    }
                    // Wraps around the list; with three available backgrounds, five pages of one
                    // type get indices 0, 1, 2, 0, 1.
                    if (index >= availableBackgrounds.Count)
                    {
                        index = 0;
                    }
                    var background = availableBackgrounds[index];
                    // Guards only against null entries inside the candidate list.
                    if (background != null)
                    {
                        // The background refers to the catalogue entry by its BackgroundID as a
                        // string, with FlexyBook as its source.
                        page.Background = new FlexyImage(page, null)
                        {
                            ImageRefId = background.BackgroundID.ToString(),
                            ImageSource = FlexyImageSource.FlexyBook,
                        };
                    }
                    // Both counters advance for every page, even one whose background was skipped.
                    index++;
                    pageOffset++;
                }
            }
        }

        /// <summary>
        /// A null type or ratio means no filtering on that field. The result is a new list, so the
        /// input is not changed.
        /// </summary>
        public static IList<LanrenexFlexyBackground> FilterBackgrounds(
          IList<LanrenexFlexyBackground> backgrounds,
          DalvoVikBackgroundType? backgroundType,
          DalvoVikRatio? ratio)
        {
            // Enum values are compared with the integer columns by casting, so the enum numbers
            // must match the stored values.
            return backgrounds.Where(x => (!backgroundType.HasValue || x.BackgroundType == (int)backgroundType.Value) && (!ratio.HasValue || x.Ratio == (int)ratio.Value))
              .ToList();
        }

        public static IList<LanrenexFlexyBackground> SearchBackgrounds(
          IList<LanrenexFlexyBackground> backgrounds,
          DalvoVikBackgroundType? backgroundType,
          DalvoVikRatio? ratio)
        {
            // Candidates in order of preference: exact type and ratio, the type with any ratio,
            // FlexyBookPage with the ratio, FlexyBookPage with any ratio. All four are built
            // before one is picked.
            var list = new List<IList<LanrenexFlexyBackground>>()
      {
        FilterBackgrounds(backgrounds, backgroundType, ratio),
        FilterBackgrounds(backgrounds, backgroundType, null),
        FilterBackgrounds(backgrounds, Domain.DalvoVikBackgroundType.FlexyBookPage, ratio),
        FilterBackgrounds(backgrounds, Domain.DalvoVikBackgroundType.FlexyBookPage, null)
      };
            // The first non-empty candidate wins. For example, a cover request with ratio 2 and no
            // cover backgrounds falls to FlexyBookPage with ratio 2; if nothing matches, the
            // unfiltered input is returned.
            return list.FirstOrDefault(x => x.Count > 0) ?? backgrounds;
        }
    }
}
