/*
 * Describes one profile property: its name, caption, default value, whether it is mandatory, a
 * property type, and an optional extra argument. The two shorter constructors chain to the full
 * one, filling in a String type and a null argument. All values are read-only once the object is
 * built.
 */
using System;
using System.ComponentModel;

namespace ValnoRa.DiLand {
	/// <summary>
	/// Descrizione di riepilogo per ProfilePropertyInfo.
	/// </summary>
	public class ProfilePropertyInfo {
		/// <summary>
		/// Shortest form. The type defaults to ProfilePropertyType.String and the argument to null.
		/// </summary>
		public ProfilePropertyInfo(
                string name, 
                string caption, 
                object defaultValue, 
                bool mandatory) :
            this(name, caption, defaultValue, mandatory, ProfilePropertyType.String) { }

        /// <summary>
        /// Chains to the full constructor with a null argument.
        /// </summary>
        public ProfilePropertyInfo(
                string name, 
                string caption, 
                object defaultValue, 
                bool mandatory, 
                ProfilePropertyType type) :
            this(name, caption, defaultValue, mandatory, type, null) { }

        private string name = null;
        private string caption = null;
        private object defaultValue = null;
        private bool mandatory = false;
        private ProfilePropertyType type = ProfilePropertyType.String;
        /// <summary>
        /// Extra data whose meaning depends on Type. It stays null unless the full constructor
        /// supplies it.
        /// </summary>
        private object argument = null;
        
        /// <summary>
        /// The only constructor that assigns the fields; the other two reach it through this(...).
        /// </summary>
        public ProfilePropertyInfo(
                string name, 
                string caption, 
                object defaultValue,
                bool mandatory,
                ProfilePropertyType type,
                object argument) {
            this.name = name;
            this.caption = caption;
            this.defaultValue = defaultValue;
            this.mandatory = mandatory;
            this.type = type;
            this.argument = argument;
        }


        public string Name {
            get {
                return this.name;
            }
        }

        public string Caption {
            get {
                return this.caption;
            }
        }

        public object DefaultValue {
            get {
                return this.defaultValue;
            }
        }

        public ProfilePropertyType Type {
            get {
                return this.type;
            }
        }

        /// <summary>
        /// Returned as given to the constructor, with no conversion and no check against Type.
        /// </summary>
        public object Argument {
            get {
                return this.argument;
            }
        }

        public bool Mandatory {
            get {
                return this.mandatory;
            }
        }
    }
}
