/*
 * Class-only attribute carrying a name fixed by its constructor and an optional FeatureName set as
 * a named argument.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CreableTypeAttribute : Attribute
    {
        public CreableTypeAttribute(string name)
        {
            Name = name;
        }

        public string FeatureName { get; set; }
        public string Name { get; private set; }
    }
}
