/*
 * Class-level attribute that links an output profile class to the Type of its descriptor; it only
 * stores that Type and exposes it read-only.
 */
using System;

namespace ValnoRa.DiLand.OutputProfiles
{
    /// <summary>
    /// A custom attribute for the OutputProfile classes
    /// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class OutputProfileAttribute : Attribute
	{
		private Type outputProfileDescriptorType;

		public OutputProfileAttribute(Type OutputProfileDescriptorType)
		{
			outputProfileDescriptorType = OutputProfileDescriptorType;
		}

		public Type OutputProfileDescriptorType
		{
			get { return outputProfileDescriptorType; }
		}
	}
}
