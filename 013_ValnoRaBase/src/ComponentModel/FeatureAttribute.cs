/*
 * Holds a default boolean, an optional implementation-date text and two settable flags. Given only
 * the date, DefaultValue is true; given only the boolean, ImplementationDate is null.
 */
using System;

namespace ValnoRa.Base.ComponentModel
{
    public class FeatureAttribute : Attribute
    {
        public FeatureAttribute(string implementationDate) : this(true, implementationDate)
        {
        }

        public FeatureAttribute(bool defaultValue, string implementationDate)
        {
            DefaultValue = defaultValue;
            ImplementationDate = implementationDate;
        }

        public FeatureAttribute(bool defaultValue) : this(defaultValue, null)
        {
        }

        public bool CreativeDesign { get; set; }
        public bool DefaultValue { get; set; }
        public string ImplementationDate { get; private set; }
        public bool LanrenexMaticEnhance { get; set; }
    }
}
