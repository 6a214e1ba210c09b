/*
 * Marker attribute for properties, with no parameters or data.
 */
namespace ValnoRa.Base.ComponentModel
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class EncryptedAttribute : Attribute
	{
		public EncryptedAttribute()
		{
		}
	}
}
