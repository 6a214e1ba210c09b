namespace ValnoRa.Base.Utils {
	using ValnoRa.Base.ComponentModel;
	using System;
	using System.Reflection;

	public static class EnumUtils {
		#region Public Methods and Operators

		/// <summary>
		/// Returns the text of the first StringValueAttribute on the enum member, or the member
		/// name when it has none.
		/// </summary>
		public static string GetStringValue(this Enum value) {
			// Get the type
			Type type = value.GetType();

			// Get fieldinfo for this type
			FieldInfo fieldInfo = type.GetField(value.ToString());

			// Get the stringvalue attributes
			var attribs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];

			// Return the first if there was a match.
			return attribs.Length > 0 ? attribs[0].StringValue : value.ToString();
		}

		#endregion
	}
}
