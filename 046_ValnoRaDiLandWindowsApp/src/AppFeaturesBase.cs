/*
 * Works out which boolean feature switches are on by reflecting over the public read-write bool
 * properties of the runtime type, so subclasses declare the switches themselves. Initialize
 * computes each switch from its FeatureAttribute, the license and the updates expiration date.
 * Names in the enabled list then force a switch on, and any "Features" entry in props has the last
 * word. The constructor applies the props entries once already. Date checks only mean something
 * after Initialize has stored the expiration date, which is DateTime.MinValue until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppFeaturesBase
	{
		private readonly Props props;
		private string[] enabledFeatures;
		private DateTime updatesExpirationDate;

		private bool? DefaultDebug = new bool?(true);

		public AppFeaturesBase(Props props)
		{
			this.props = props;
			UpdatePropertiesByProps();
		}

		public bool HasUpdatesExpirationDate
		{
			// Both bounds are exclusive. The unset MinValue and any date from the far-future
			// cutoff on both count as having no expiration date.
			get { return updatesExpirationDate > DateTime.MinValue && updatesExpirationDate < new DateTime(2050, 12, 31); }
		}

		public string ImplementationDateChanges { get; set; }

		public int MaxNumberOfConcurrentWebClients { get; set; }

		public DateTime UpdatesExpirationDate
		{
			get { return updatesExpirationDate; }
		}

		public void Initialize(DateTime updatesExpirationDate, string[] features)
		{
			this.updatesExpirationDate = updatesExpirationDate;
			enabledFeatures = features;

			// GetType() rather than typeof(AppFeaturesBase), so the switches declared on
			// subclasses are visited. Read-only bools such as HasUpdatesExpirationDate fail the
			// CanWrite test and are skipped.
			foreach (var property in GetType().GetProperties())
			{
				if(property.CanRead && property.CanWrite && property.PropertyType == typeof(bool))
				{
					// Without a FeatureAttribute the switch starts false, and only the enabled
					// list or props can turn it on.
					var value = false;
					var attribute = property.GetCustomAttributes(typeof (FeatureAttribute), true).FirstOrDefault() as FeatureAttribute;
					if(attribute != null)
					{
						var conditions = new List<bool>();
						conditions.Add(attribute.DefaultValue);
						conditions.Add(IsFeatureSupportedByImplementationDate(attribute.ImplementationDate));
						if(attribute.CreativeDesign)
						{
							conditions.Add(DiLandApp.Core.LicensedFeatures.CreativeDesign);
						}
						// Every condition must hold: the attribute default, the
						// implementation-date check and, for CreativeDesign features, the licensed
						// Creative Design flag.
						value = conditions.All(x => x);
					}
					if(IsFeatureSupportedByEnabledFeatures(property.Name))
					{
						value = true;
					}
					property.SetValue(this, value, null);
				}
			}
			// Runs last, so props entries override both the attribute result and the enabled list.
			UpdatePropertiesByProps();
		}

		/// <summary>
		/// Demo licenses accept every feature, and an empty date rejects it. The month is parsed as
		/// its first day and moved one month on, so "Y-03" becomes Y-04-01. The feature is
		/// supported when that date is on or before the stored expiration date. A malformed string
		/// makes ParseExact throw FormatException.
		/// </summary>
		public bool IsFeatureSupportedByImplementationDate(string implementationDateAsString)
		{
			if (DiLandApp.Core.LicensedFeatures != null && DiLandApp.Core.LicensedFeatures.Demo)
			{
				return true;
			}

			if (StringUtils.IsNullOrEmpty(implementationDateAsString))
				return false;

			DateTime implementationDate = DateTime.ParseExact(implementationDateAsString, "yyyy-MM", CultureInfo.InvariantCulture);
			implementationDate = implementationDate.AddMonths(1);

			// ImplementationDateChanges holds three yyyy-MM months split by '#': from, to and
			// target. A date strictly after the first day of from and before the last day of to is
			// replaced by the first day of target, without the one-month shift. For example, with
			// "Y-01#Y-06#Z-01", Y-04-01 becomes Z-01-01. Fewer than three parts throw
			// IndexOutOfRangeException.
			if (StringUtils.HasContent(ImplementationDateChanges))
			{
				string[] parts = ImplementationDateChanges.Split(new char[] { '#' });
				DateTime dateFrom = DateTime.ParseExact(parts[0], "yyyy-MM", CultureInfo.InvariantCulture);
				DateTime endOfMonthDate = DateTime.ParseExact(parts[1], "yyyy-MM", CultureInfo.InvariantCulture).AddMonths(1).AddDays(-1);
				DateTime dateTo = DateTime.ParseExact(parts[2], "yyyy-MM", CultureInfo.InvariantCulture);
				if (implementationDate > dateFrom && implementationDate < endOfMonthDate)
				{
					implementationDate = dateTo;
				}
			}

			if (implementationDate <= updatesExpirationDate)
			{
				return true;
			}

			return false;
		}

		public bool IsFeatureSupportedByPropertyName(string name)
		{
			// Case-sensitive lookup. A missing property gives false, and a property that is not
			// bool makes the cast throw.
			var property = GetType().GetProperty(name);
			return property != null && (bool) property.GetValue(this, null);
		}
		
		public bool IsTypeSupported(Type type)
		{
			var attribute = type.GetCustomAttributes(typeof(CreableTypeAttribute), true).FirstOrDefault() as CreableTypeAttribute;
			// A type is supported when it has no CreableTypeAttribute, when the attribute names no
			// feature, or when that named switch is currently true.
			return attribute == null || !StringUtils.HasContent(attribute.FeatureName) || IsFeatureSupportedByPropertyName(attribute.FeatureName);
		}

		private bool IsFeatureSupportedByEnabledFeatures(string name)
		{
			// Exact, case-sensitive match. A null list, as before Initialize, enables nothing.
			if (enabledFeatures != null && enabledFeatures.Contains(name))
				return true;

			return false;
		}

		private void UpdatePropertiesByProps()
		{
			foreach (var property in GetType().GetProperties())
			{
				if(property.CanRead && property.CanWrite && property.PropertyType == typeof(bool))
				{
					// Only keys present in the "Features" section are applied, so switches without
					// an entry keep their current value.
					var propertyExists = props.ContainsProperty("Features", property.Name);
					if(propertyExists)
					{
						var value = props.GetProperty<bool>("Features", property.Name, false);
						property.SetValue(this, value, null);
					}
				}
			}
		}
	}
}
