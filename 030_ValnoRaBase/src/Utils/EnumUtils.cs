/*
 * Extension that returns the text of an enum value's first StringValueAttribute, or the value's
 * own name when its field has none.
 */
using System;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.Base.Utils
{
  public static class EnumUtils
  {
    public static string GetStringValue(this Enum value)
    {
      // Get the type
      Type type = value.GetType();
      // Get fieldinfo for this type
      System.Reflection.FieldInfo fieldInfo = type.GetField(value.ToString());
      // Get the stringvalue attributes
      StringValueAttribute[] attribs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];

      // The attribute lookup passes false, so only attributes declared on the field itself count.
      if (attribs.Length > 0)
      {
        return attribs[0].StringValue;
      }
      else
      {
        return value.ToString();
      }
    }
  }
}
