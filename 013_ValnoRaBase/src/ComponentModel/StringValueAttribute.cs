/*
 * Attaches a string to the member it marks; subclasses may change it.
 */
using System;

namespace ValnoRa.Base.ComponentModel
{
	public class StringValueAttribute : Attribute
	{
		public StringValueAttribute(string value)
		{
			StringValue = value;
		}

		public string StringValue { get; protected set; }
	}
}
