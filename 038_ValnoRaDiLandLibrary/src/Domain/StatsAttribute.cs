/*
 * Property-only attribute with an optional name, null by default, and a Type settable as a named
 * argument.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    [AttributeUsage(AttributeTargets.Property)]
    public class StatsAttribute : Attribute
    {
        public StatsAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public StatsType Type { get; set; }
    }
}
