/*
 * Extension helpers read an attribute or a child element's text from an XElement and convert it,
 * using invariant culture, to the type of the supplied default. The default is returned only when
 * the attribute or child is absent; present text that cannot be converted makes Convert.ChangeType
 * throw. The string overloads fix T to string.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace SDK_HP
{
    public static class XLinqExtensions
    {
        public static T GetAttribute<T>(this XElement element, string attributeName, T defaultValue) where T : IConvertible
        {
            var attribute = element.Attribute(attributeName);
            if (attribute == null) return defaultValue;
            return (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetAttribute(this XElement element, string attributeName, string defaultValue)
        {
            return GetAttribute<string>(element, attributeName, defaultValue);
        }

        public static T GetChildValue<T>(this XElement element, string childElementName, T defaultValue) where T : IConvertible
        {
            var attribute = element.Element(childElementName);
            if (attribute == null) return defaultValue;
            // Element.Value joins the text of all descendants, so a child holding nested elements
            // is converted as one string.
            return (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetChildValue(this XElement element, string attributeName, string defaultValue)
        {
            return GetChildValue<string>(element, attributeName, defaultValue);
        }
    }
}
