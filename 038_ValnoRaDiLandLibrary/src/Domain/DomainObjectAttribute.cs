/*
 * Attribute that describes a domain class with a name key, grid field list, default sort field and
 * optional help message, all fixed at construction.
 */
using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DomainObjectAttribute : Attribute
	{
		/// <summary>
		/// This form leaves HelpMessage null.
		/// </summary>
		public DomainObjectAttribute(string name, string gridFields, string defaultSortField)
		{
			Name = name;
			GridFields = gridFields;
			DefaultSortField = defaultSortField;
		}

		public DomainObjectAttribute(string name, string helpMessage, string gridFields, string defaultSortField)
		{
			Name = name;
			HelpMessage = helpMessage;
			GridFields = gridFields;
			DefaultSortField = defaultSortField;
		}

		public string DefaultSortField { get; private set; }

		public string GridFields { get; private set; }

		public string HelpMessage { get; private set; }

		public string Name { get; private set; }
	}
}
