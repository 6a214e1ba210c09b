/*
 * Extension methods for reading typed values from XML elements, with a caller-supplied fallback,
 * and for writing values back as attribute strings. Most typed readers first fetch the raw text
 * through the string GetAttributeValueOrDefault overload and return the default when the attribute
 * is absent. They then parse that text. Numeric and other IConvertible values go through the
 * shared Parse helper in the invariant culture. SetAttributeConvertedValue writes thicknesses,
 * font styles and font weights in the forms the readers accept.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Utils
{
  /// <summary>
  /// Metodi di estensione per supportare i valori di default nell'interrogazione
  /// degli elementi XML
  /// </summary>
  public static class XLinqUtils
  {
    #region Lettura

    /// <summary>
    /// Saves the element into a new memory stream and rewinds it to position 0 so the caller reads
    /// from the start; the caller owns the returned stream.
    /// </summary>
    public static System.IO.Stream ToStream(this XElement element)
    {
      var stream = new System.IO.MemoryStream();
      element.Save(stream);
      stream.Position = 0;
      return stream;
    }

    /// <summary>
    /// An attribute that is present but empty returns the empty string; defaultValue is used only
    /// when the attribute is missing.
    /// </summary>
    public static string GetAttributeValueOrDefault(this XElement element, string name, string defaultValue)
    {
      XAttribute attr = element.Attribute(name);
      if (attr != null)
        return attr.Value;
      return defaultValue;
    }

    /// <summary>
    /// Reads the first child element with that name; its Value joins the text of all its
    /// descendants.
    /// </summary>
    public static string GetElementValueOrDefault(this XElement element, string name, string defaultValue)
    {
      XElement attr = element.Element(name);
      if (attr != null)
        return attr.Value;
      return defaultValue;
    }

    /// <summary>
    /// Parses the attribute text as an enum member name or number, ignoring case; text that matches
    /// no member throws instead of yielding the default.
    /// </summary>
    public static T GetAttributeEnumValueOrDefault<T>(this XElement element, string name, T defaultValue) where T : IConvertible
    {
      XAttribute attr = element.Attribute(name);
      if (attr != null)
        return (T)Enum.Parse(typeof(T), attr.Value, true);

      return defaultValue;
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" converts to 1.5 whatever the thread's culture is.
    /// </summary>
    private static T Parse<T>(string sourceValue) where T : IConvertible
    {
      return (T)Convert.ChangeType(sourceValue, typeof(T), CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Only a missing attribute yields the default. Unparsable text is logged and rethrown with the
    /// attribute name as the message, so the caller can tell which attribute failed.
    /// </summary>
    public static T GetAttributeValueOrDefault<T>(this XElement element, string name, T defaultValue) where T : IConvertible
    {
      XAttribute attr = element.Attribute(name);
      if (attr != null)
      {
        try
        {
          return Parse<T>(attr.Value);
        }
        catch (Exception ex)
        {
          LogManager.GenericLogger.Error(ex);
          throw new Exception(name, ex);
        }
      }
      return defaultValue;
    }

    public static decimal GetAttributeDecimalValueOrDefault(this XElement element, string name, decimal defaultValue)
    {
      return GetAttributeValueOrDefault<decimal>(element, name, defaultValue);
    }

    /// <summary>
    /// Unlike the generic reader, text that does not match format exactly returns defaultValue
    /// rather than throwing.
    /// </summary>
    public static DateTime GetAttributeExactDateTimeOrDefault(this XElement element, string name, string format, DateTime defaultValue)
    {
      string strDateValue = GetAttributeValueOrDefault(element, name, null);
      if (strDateValue != null)
      {
        DateTime retValue;
        if (!DateTime.TryParseExact(strDateValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out retValue))
          return defaultValue;
        return retValue;
      }
      return defaultValue;
    }

    /// <summary>
    /// Accepts a '#'-prefixed string, handed to ColorUtils.ToColor, or four '|'-separated bytes in
    /// alpha, red, green, blue order. For example, "255|0|128|0" gives an opaque green of 128. Any
    /// other shape returns the default.
    /// </summary>
    public static Brush GetAttributeBrushOrDefault(this XElement element, string name, Brush defaultValue)
    {
      string strValue = GetAttributeValueOrDefault(element, name, null);
      if (strValue != null)
      {
        if (strValue.StartsWith("#"))
          return new SolidColorBrush(ColorUtils.ToColor(strValue));

        // Empty entries are dropped, so "255||0|128|0" still counts as four parts.
        string[] rgba = strValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        if (rgba.Length == 4)
        {
          return new SolidColorBrush(Color.FromArgb(byte.Parse(rgba[0], CultureInfo.InvariantCulture),
                                                    byte.Parse(rgba[1], CultureInfo.InvariantCulture),
                                                    byte.Parse(rgba[2], CultureInfo.InvariantCulture),
                                                    byte.Parse(rgba[3], CultureInfo.InvariantCulture)));
        }
      }
      return defaultValue;
    }

    public static Thickness GetAttributeThicknessOrDefault(this XElement element, string name, Thickness defaultValue)
    {
      string strValue = GetAttributeValueOrDefault(element, name, null);
      if (strValue != null)
      {
        // 5 , 1 , 5 , 5  => ThicknessConverter.ConvertToString
        string[] lrtb = strValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        // Falls back to '|' separation only when splitting on commas did not give exactly four
        // parts.
        if (lrtb.Length != 4)
          lrtb = strValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        if (lrtb.Length == 4)
        {
          // The parts are taken as left, top, right, bottom, the same order the writer emits.
          return new Thickness(double.Parse(lrtb[0], CultureInfo.InvariantCulture),
                               double.Parse(lrtb[1], CultureInfo.InvariantCulture),
                               double.Parse(lrtb[2], CultureInfo.InvariantCulture),
                               double.Parse(lrtb[3], CultureInfo.InvariantCulture));
        }
      }
      return defaultValue;
    }

    public static FontFamily GetAttributeFontFamilyOrDefault(this XElement element, string name, FontFamily defaultValue)
    {
      string strValue = GetAttributeValueOrDefault(element, name, null);
      if (strValue != null)
      {
        return new FontFamily(strValue);
      }
      return defaultValue;
    }

    /// <summary>
    /// Only the exact, case-sensitive text "Italic" gives italic; any other present text gives
    /// Normal, not the default.
    /// </summary>
    public static FontStyle GetAttributeFontStyleOrDefault(this XElement element, string name, FontStyle defaultValue)
    {
      string strValue = GetAttributeValueOrDefault(element, name, null);
      if (strValue != null)
      {
        if (strValue == "Italic")
          return FontStyles.Italic;
        else
          return FontStyles.Normal;
      }
      return defaultValue;
    }

    /// <summary>
    /// The match is case-sensitive: "bold" or any unlisted weight name becomes Normal rather than
    /// the default.
    /// </summary>
    public static FontWeight GetAttributeFontWeightOrDefault(this XElement element, string name, FontWeight defaultValue)
    {
      string strValue = GetAttributeValueOrDefault(element, name, null);
      if (strValue != null)
      {
        if (strValue == "Bold")
          return FontWeights.Bold;
        else if (strValue == "ExtraBold")
          return FontWeights.ExtraBold;
        else if (strValue == "Light")
          return FontWeights.Light;
        else
          return FontWeights.Normal;
      }
      return defaultValue;
    }


    #endregion

    #region Scrittura

    /// <summary>
    /// A null value writes nothing and leaves any existing attribute untouched. The type checks run
    /// in order, and anything unmatched goes through Convert.ToString in the invariant culture, so
    /// the double 1.5 becomes "1.5".
    /// </summary>
    public static void SetAttributeConvertedValue(this XElement element, string name, object value)
    {
      if (value != null)
      {
        string strValue = null;
        if (value is SolidColorBrush)
        {
          // Colori...
          SolidColorBrush backBrush = value as SolidColorBrush;

          Color backColor = backBrush.Color;
          strValue = ColorUtils.ToHexString(backColor);
        }
        else if (value is Thickness)
        {
          var th = (Thickness)value;
          // Writes the comma form that GetAttributeThicknessOrDefault tries first; for example, a
          // thickness of 5,1,5,5 reads back unchanged.
          strValue = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", th.Left, th.Top, th.Right, th.Bottom);
        }
        else if (value is FontFamily)
        {
          FontFamily ff = value as FontFamily;
          strValue = string.Format(CultureInfo.InvariantCulture, "{0}", ff.Source);
        } 
        else if (value is FontStyle) 
        {
          FontStyle fs = (FontStyle) value;
          strValue = string.Format(CultureInfo.InvariantCulture, "{0}", fs);
        }
        else if (value is FontWeight)
        {
          FontWeight fw = (FontWeight) value;
          strValue = string.Format(CultureInfo.InvariantCulture, "{0}", fw);
        }
        else
        {
          strValue = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        if (strValue != null)
          element.SetAttributeValue(name, strValue);
      }
    }

    #endregion

  }
}
