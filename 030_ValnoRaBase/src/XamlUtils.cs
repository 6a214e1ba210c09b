using System.Windows.Markup;


namespace ValnoRa.Base
{
  /// <summary>
  /// Utility class for conversion purpose
  /// </summary>
  public static class XamlUtils
  {
    public static T ConvertStringToObject<T>(string str) where T : class
    {
      // Null or empty text returns null. If the markup's root is not a T, the cast throws.
      if (!string.IsNullOrEmpty(str))
      {
        return (T)XamlReader.Load(str);
      }

      return null;
    }
  }
}
