/*
 * Attaches a managed type, an element count and a text to single enum members, then reads them
 * back by reflection; Header's EMLDataAccessTag uses it to record what each tag returns. The three
 * getters share GetFields and fall back to null, 0 or an empty string when a member carries none.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    class PresetAttribute : Attribute
    {
        /// <summary>
        /// Count defaults to 1, so a member marked only with a type reads as one element.
        /// </summary>
        public PresetAttribute(Type in_type, long in_num = 1, string in_text = "")
        {
            _type = in_type;
            _num = in_num;
            _text = in_text;
        }

        public static long GetNum(Enum in_e)
        {
            PresetAttribute[] atr = GetFields(in_e);

            if (0 >= atr.Length)
            {
                return 0;
            }

            // AllowMultiple is false, so the array holds at most one attribute, and index 0 is
            // that attribute.
            return atr[0]._num;
        }
        public static string GetText(Enum in_e)
        {
            PresetAttribute[] atr = GetFields(in_e);

            if (0 >= atr.Length)
            {
                return string.Empty;
            }

            return atr[0]._text;
        }
        public static Type GetType(Enum in_e)
        {
            PresetAttribute[] atr = GetFields(in_e);

            if (0 >= atr.Length)
            {
                return null;
            }

            return atr[0]._type;
        }

        private static PresetAttribute[] GetFields(Enum in_e)
        {
            Type enumType = in_e.GetType();
            // Here in_e.GetType() is the value's instance method, not the static GetType above. An
            // unnamed value, such as an undefined number cast to the enum, gives a null name, and
            // GetField then throws ArgumentNullException.
            string enumName = Enum.GetName(enumType, in_e);
            return (PresetAttribute[])enumType.GetField(enumName).GetCustomAttributes(typeof(PresetAttribute), false);
        }

        private long _num;
        private string _text = string.Empty;
        private Type _type;
    }
}
