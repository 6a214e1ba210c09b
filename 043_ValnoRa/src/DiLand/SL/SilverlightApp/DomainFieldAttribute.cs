/*
 * Defines an attribute, allowed only on properties, that tags a property with a header text and a
 * DomainFieldType; both are set once by the constructor and are read-only afterwards.
 */
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class DomainFieldAttribute

    [AttributeUsage(AttributeTargets.Property)]
    public class DomainFieldAttribute : Attribute
    {
        #region constructor

        public DomainFieldAttribute(string header, DomainFieldType fieldType)
        {
            Header = header;
            FieldType = fieldType;
        }

        #endregion 

        #region properties

        public DomainFieldType FieldType { get; private set; }

        public string Header { get; private set; }

        #endregion
    }

    #endregion
}
