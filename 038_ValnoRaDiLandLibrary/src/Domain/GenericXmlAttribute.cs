/*
 * Property-only attribute holding an optional name, which stays null when the constructor gets no
 * argument.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    [AttributeUsage(AttributeTargets.Property)]
    public class GenericXmlAttribute : Attribute
    {
        public GenericXmlAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
