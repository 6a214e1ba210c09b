/*
 * Defines an exception type that adds nothing to Exception, offering only parameterless and
 * message constructors.
 */
using System;

namespace Org.Mentalis.Utilities
{
	/// <summary>
	/// Summary description for PrivilegeException.
	/// </summary>
	public class PrivilegeException : Exception
	{
		#region Constructors
		public PrivilegeException() : base() 
		{
		}

		public PrivilegeException(string message) : base(message) 
		{
		}
		#endregion Constructors
	}
}
