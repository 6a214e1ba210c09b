using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class Properties

    /// <summary>
    /// Dictionary with some properties.
    /// </summary>
    public class Properties : Dictionary<string, object>
    {
        #region public methods

        /// <summary>
        /// Returns the value or the default one if the value is not present.
        /// </summary>
        /// <typeparam name="T">Type value.</typeparam>
        /// <param name="name">Value name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>The result value.</returns>
        public T GetEnumValueOrDefault<T>(string name, T defaultValue)
        {
            if (ContainsKey(name))
            {
                // The stored value is read through ToString and parsed ignoring case, so both an
                // enum value and its name work. An unknown name makes Enum.Parse throw, and a null
                // value makes ToString throw.
                var str = this[name].ToString();

                return (T)Enum.Parse(typeof(T), str, true);
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the value or the default one if the value is not present.
        /// </summary>
        /// <typeparam name="T">Type value.</typeparam>
        /// <param name="name">Value name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>The result value.</returns>
        public T GetValueOrDefault<T>(string name, T defaultValue)
        {
            if (ContainsKey(name))
            {
                // This is a plain cast, so a boxed value must be exactly T. For example, an int
                // stored here and read as long throws InvalidCastException.
                return (T)this[name];
            }
            return defaultValue;
        }

        #endregion
    }

    #endregion
}
