/*
 * Computes the feature switches of a derived class through reflection over its public bool
 * properties. Props "Features" overrides are applied at construction and again at the end of
 * Initialize, so they win over both the attribute checks and the licence's enabled list. Callers
 * then query switches by property name, or through a type's CreableType attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.WindowsApp.Management;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library;

namespace ValnoRa.DiLand.WindowsApp
{ 
	public class AppFeaturesBase
	{
        private const bool DefaultDebug = true;

		private readonly Props props;

		private string[] enabledFeatures;
		private DateTime updatesExpirationDate;

		public AppFeaturesBase(Props props)
		{
			this.props = props;
			UpdatePropertiesByProps();
		}

		public DateTime UpdatesExpirationDate
		{
			get { return updatesExpirationDate; }
		}

		/// <summary>
		/// Every readable, writable bool is recomputed here, so a switch that no check supports
		/// ends false even if it was true before.
		/// </summary>
		public void Initialize(DateTime updatesExpirationDate, string[] features)
		{
			this.updatesExpirationDate = updatesExpirationDate;
			enabledFeatures = features;

			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (propertyInfo.CanRead && propertyInfo.CanWrite && propertyInfo.PropertyType == typeof(bool))
				{
					bool shouldBeEnabled = false;
					var featureAttribute = propertyInfo.GetCustomAttributes(typeof(FeatureAttribute), true).FirstOrDefault() as FeatureAttribute;
					if (featureAttribute != null)
					{
						var boolPropertyValues = new List<bool>();
						boolPropertyValues.Add(featureAttribute.DefaultValue);
						boolPropertyValues.Add(IsFeatureSupportedByImplementationDate(featureAttribute.ImplementationDate));
						if (featureAttribute.CreativeDesign)
						{
							boolPropertyValues.Add(DiLandApp.Core.LicensedFeatures.CreativeDesign);
						}

						// The switch goes on only if the attribute's default, the date check and,
						// when requested, CreativeDesign are each true.
						shouldBeEnabled = boolPropertyValues.All(x => x);
					}

					// The licence's enabled list turns a switch on even when its attribute checks
					// fail or it has no attribute.
					if (IsFeatureSupportedByEnabledFeatures(propertyInfo.Name))
					{
						shouldBeEnabled = true;
					}

					propertyInfo.SetValue(this, shouldBeEnabled, null);
				}
			}

			// This runs last so that Props values override what the loop just computed.
			UpdatePropertiesByProps();
		}

		public bool IsFeatureSupportedByImplementationDate(string implementationDateAsString)
		{
			// A Demo licence passes every date check, including one with no date.
			if (DiLandApp.Core.LicensedFeatures.Demo)
			{
				return true;
			}

			if (implementationDateAsString.IsNullOrEmpty())
			{
				return false;
			}

			// ParseExact throws FormatException for anything not in yyyy-MM form. AddMonths(1)
			// moves to the first day of the next month, so "2017-03" passes only when
			// updatesExpirationDate is at or after the start of the following month.
			var implementationDate = DateTime.ParseExact(implementationDateAsString, "yyyy-MM", null).AddMonths(1);
			if (implementationDate <= updatesExpirationDate)
			{
				return true;
			}

			return false;
		}

		public bool IsFeatureSupportedByPropertyName(string name)
		{
			PropertyInfo propertyInfo = GetType().GetProperty(name);
			// An unknown name gives false, and a property that is not bool would fail the cast.
			return propertyInfo != null && (bool)propertyInfo.GetValue(this, null);
		}

		public bool IsTypeSupported(Type type)
		{
			var attribute = type.GetCustomAttributes(typeof(CreableTypeAttribute), true).FirstOrDefault() as CreableTypeAttribute;
			// A type with no attribute or no feature name is always supported; otherwise the named
			// switch decides.
			return attribute == null || !attribute.FeatureName.HasContent() || IsFeatureSupportedByPropertyName(attribute.FeatureName);
		}

		private bool IsFeatureSupportedByEnabledFeatures(string name)
		{
			return enabledFeatures != null && enabledFeatures.Contains(name);
		}

		private void UpdatePropertiesByProps()
		{
			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (propertyInfo.CanRead && propertyInfo.CanWrite && propertyInfo.PropertyType == typeof(bool))
				{
					if (props.ContainsProperty("Features", propertyInfo.Name))
					{
						var isEnabled = props.GetProperty("Features", propertyInfo.Name, false);
						propertyInfo.SetValue(this, isEnabled, null);   
					}
				}
			}
		}
	}
}
