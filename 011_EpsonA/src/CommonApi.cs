/*
 * Translates between the printer's numeric paper codes and the driver interface's types. A static
 * constructor loads code and paper-type pairs from Epson_A.xml once, and later lookups read that
 * shared dictionary. GetFormats builds a fixed catalogue of formats, marks each available by
 * comparing the roll width with its sides, and attaches the paper-type list. GetEventDescription
 * and GetPrinterStatus turn native codes into text and into the driver's status enum.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using ValnoRa.DiLand.Interfaces;
using System.Windows;
using System.IO;
using System.Xml.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Epson_A
{
    static class CommonApi
    {
        #region Constants

        /// <summary>
        /// Tolerance in millimetres when matching the roll width against a format's side: a
        /// difference of up to 4 mm either way still counts as a match.
        /// </summary>
        private const int MaxPaperSizeSafeMargin = 4;

        private const int PaperSizeSafeMargin = 2;

        #endregion

        /// <summary>
        /// Paper type mapped to its positive printer code, filled only by ReadPaperTypeValues;
        /// codes of zero or less from the file never enter it.
        /// </summary>
        static Dictionary<PrinterDriverPaperType, int> paperTypeValues;

        /// <summary>
        /// Runs once before any member is used; if Epson_A.xml is missing or malformed, the error
        /// surfaces as TypeInitializationException and the class stays unusable for the rest of the
        /// process.
        /// </summary>
        static CommonApi()
        {
            ReadPaperTypeValues();
        }

        /// <summary>
        /// Reverse lookup by linear scan over the loaded pairs. An unknown code yields the enum's
        /// default value, and so does any code of zero or less, since such codes are never stored.
        /// </summary>
        public static PrinterDriverPaperType ConvertPaperToType(int paperType)
        {
            foreach (var p in paperTypeValues)
            {
                if (p.Value == paperType)
                    return p.Key;
            }
            return default(PrinterDriverPaperType);
        }

        public static string GetEventDescription(int eventCode)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Epson_A.ErrorCodes.xml";
            var culture = "en";

            using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                var doc = XElement.Load(resourceStream);
                foreach (var n in doc.Descendants("Error"))
                {
                    var key = n.Attribute("Key").Value;
                    // Keys join code and culture: event 12 matches Key "12_en" in any letter case
                    // and returns "12 (Value text)". The resource is reloaded on every call and
                    // the scan stops at the first match.
                    if (key.Equals(eventCode + "_" + culture, StringComparison.OrdinalIgnoreCase))
                        return eventCode + " (" + n.Attribute("Value").Value + ")";
                }
            }

            // Without a matching entry the bare number is returned, so callers always get some
            // text.
            return eventCode.ToString();
        }

        public static List<PrinterDriverFormat> GetFormats(int paperType,
            int paperRemaining, int paperWidth)
        {
            var formats = new List<PrinterDriverFormat>();


            // These millimetre sizes serve as roll widths (the banda argument), and several also
            // serve as fixed print lengths.
            const int beltWidth = 104;
            const int squareWidth = 129;
            const int step = 154;
            const int sheetWidth = 205;
            const int a5Height = 212;

            // banda di carta
            formats.Add(GetVariableFormat("10xS", "10xS", beltWidth, true, paperWidth, paperType));
            formats.Add(GetVariableFormat("10xL", "10xL", beltWidth, false, paperWidth, paperType));

            // banda di carta con stampe dimensionate
            formats.Add(GetFixedFormat("10x10", "10xL", beltWidth, beltWidth, paperWidth, paperType));
            // A fixed size without its own Id reuses the roll's long variable Id (10x10 takes
            // 10xL), so Ids repeat across the list while Names do not.
            formats.Add(GetFixedFormat("10x13", "10x13", beltWidth, squareWidth, paperWidth, paperType));
            formats.Add(GetFixedFormat("10x15", "10x15", beltWidth, step, paperWidth, paperType));
            formats.Add(GetFixedFormat("10x20", "10x20", beltWidth, sheetWidth, paperWidth, paperType));

            // banda di carta
            formats.Add(GetVariableFormat("13xS", "13xS", squareWidth, true, paperWidth, paperType));
            formats.Add(GetVariableFormat("13xL", "13xL", squareWidth, false, paperWidth, paperType));
            formats.Add(GetVariableFormat("13x9", "13xS", squareWidth, true, paperWidth, paperType));

            // banda di carta con stampe dimensionate
            formats.Add(GetFixedFormat("13x13", "13xL", squareWidth, squareWidth, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x15", "13x15", squareWidth, step, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x17", "13xL", squareWidth, 170, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x18", "13xL", squareWidth, 180, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x19", "13xL", squareWidth, 190, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x20", "13x20", squareWidth, sheetWidth, paperWidth, paperType));
            formats.Add(GetFixedFormat("13x26", "13xL", squareWidth, 254, paperWidth, paperType));

            // banda di carta
            formats.Add(GetVariableFormat("15xS", "15xS", step, true, paperWidth, paperType));
            formats.Add(GetVariableFormat("15xL", "15xL", step, false, paperWidth, paperType));

            // banda di carta con stampe dimensionate
            formats.Add(GetFixedFormat("15x15", "15xL", step, step, paperWidth, paperType));
            formats.Add(GetFixedFormat("15x20", "15x20", step, sheetWidth, paperWidth, paperType));
            formats.Add(GetFixedFormat("15x23", "15xL", step, 228, paperWidth, paperType));
            formats.Add(GetFixedFormat("15x30", "15xL", step, 304, paperWidth, paperType));
            formats.Add(GetFixedFormat("15x40", "15xL", step, 400, paperWidth, paperType));

            // banda di carta
            formats.Add(GetVariableFormat("20xS", "20xS", sheetWidth, true, paperWidth, paperType));
            formats.Add(GetVariableFormat("20xL", "20xL", sheetWidth, false, paperWidth, paperType));

            // banda di carta con stampe dimensionate
            formats.Add(GetFixedFormat("20x20", "20xL", sheetWidth, sheetWidth, paperWidth, paperType));
            formats.Add(GetFixedFormat("20x25", "20xL", sheetWidth, 256, paperWidth, paperType));
            formats.Add(GetFixedFormat("20x27", "20xL", sheetWidth, 273, paperWidth, paperType));
            formats.Add(GetFixedFormat("20x30", "20xL", sheetWidth, 307, paperWidth, paperType));
            formats.Add(GetFixedFormat("20x40", "20xL", sheetWidth, 400, paperWidth, paperType));

            // banda di carta
            formats.Add(GetVariableFormat("21xS", "21xS", a5Height, true, paperWidth, paperType));
            formats.Add(GetVariableFormat("21xL", "21xL", a5Height, false, paperWidth, paperType));

            // banda di carta con stampe dimensionate
            formats.Add(GetFixedFormat("A4", "21xL", a5Height, 297, paperWidth, paperType));
            // A5 is the only entry with a banda of 148. It becomes available on a 148 mm roll and,
            // through its 212 mm length, on a 212 mm roll.
            formats.Add(GetFixedFormat("A5", "21xS", 148, a5Height, paperWidth, paperType));
            foreach (var f in formats)
            {
                f.DpiX = 360;
                f.DpiY = 360;
            }


            return formats;
        }

        /// <summary>
        /// Null means no usable status. Offline maps to it, and so does any code not listed. Busy,
        /// firmware update, operating, sleep and standby all count as Ready.
        /// </summary>
        public static PrinterDriverPrinterStatus? GetPrinterStatus(PSM_STATUS status)
        {
            if (status == PSM_STATUS.PSM_STATUS_OFFLINE)
                return null;

            if (status == PSM_STATUS.PSM_STATUS_ERROR)
                return PrinterDriverPrinterStatus.Error;

            if (status == PSM_STATUS.PSM_STATUS_PRINTING)
                return PrinterDriverPrinterStatus.Printing;

            if (status == PSM_STATUS.PSM_STATUS_BUSY ||
                status == PSM_STATUS.PSM_STATUS_FIRMUPDATE ||
                status == PSM_STATUS.PSM_STATUS_OPERATING ||
                status == PSM_STATUS.PSM_STATUS_SLEEP ||
                status == PSM_STATUS.PSM_STATUS_STANDBY)
                return PrinterDriverPrinterStatus.Ready;

            return null;
        }

        /// <summary>
        /// Adds one entry per loaded paper type and flags as available only the type whose code
        /// equals paperType. With a paperType of 0 or less, no entry is available.
        /// </summary>
        private static void AppendSupportedPaper(PrinterDriverFormat f, int paperType)
        {
            foreach (var p in paperTypeValues)
            {
                f.PaperTypes.Add(new PrinterDriverSupportedPaperType
                {
                    PaperType = p.Key,
                    IsAvailable = paperType == p.Value
                });
            }      
        }

        /// <summary>
        /// Available when the roll width is within 4 mm of either side. For 10x15 (104 by 154) with
        /// paperWidth 152 the differences are 48 and 2, and 2 is within the margin. Min and max
        /// width are both lato, which fixes the print length.
        /// </summary>
        private static PrinterDriverFormat GetFixedFormat(string name, string id, int banda, int lato,
            int paperWidth, int paperType)
        {
            var f = new PrinterDriverFormat()
            {
                IsAvailable = Math.Abs(paperWidth - banda) <= MaxPaperSizeSafeMargin || Math.Abs(paperWidth - lato) <= MaxPaperSizeSafeMargin,
                HeightInMm = banda,
                MinWidthInMm = lato,
                MaxWidthInMm = lato,
                Id = id,
                Name = name,
                PrintsPerSheet = 1,
                RemainingQuantity = Int32.MaxValue
            };
            AppendSupportedPaper(f, paperType);            

            return f;
        }

        /// <summary>
        /// Available only when the roll width matches banda within 4 mm. small allows lengths from
        /// 89 mm up to banda, otherwise from banda up to 1000 mm: 15xS spans 89 to 154 and 15xL
        /// spans 154 to 1000.
        /// </summary>
        private static PrinterDriverFormat GetVariableFormat(string name, string id, int banda, bool small,
            int paperWidth, int paperType)
        {
            var f = new PrinterDriverFormat()
            {
                IsAvailable = Math.Abs(paperWidth - banda) <= MaxPaperSizeSafeMargin,
                HeightInMm = banda,
                MinWidthInMm = small ? 89 : banda,
                MaxWidthInMm = small ? banda : 1000,
                Id = id,
                Name = name,
                PrintsPerSheet = 1,
                RemainingQuantity = Int32.MaxValue
            };
            AppendSupportedPaper(f, paperType);

            return f;
        }

        /// <summary>
        /// Each PaperType element needs an Id naming a PrinterDriverPaperType member and an integer
        /// Value. A bad name or number throws, and a repeated Id with a positive Value makes Add
        /// throw ArgumentException.
        /// </summary>
        private static void ReadPaperTypeValues()
        {
            paperTypeValues = new Dictionary<PrinterDriverPaperType, int>();
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Epson_A.xml");
            
            var doc = XElement.Load(path);
            foreach (var n in doc.Descendants("PaperType"))
            {
                var id = (PrinterDriverPaperType)Enum.Parse(typeof(PrinterDriverPaperType), n.Attribute("Id").Value);
                var val = Int32.Parse(n.Attribute("Value").Value);
                if (val > 0)
                {
                    paperTypeValues.Add(id, val);
                }
            }
        }

    }
}
