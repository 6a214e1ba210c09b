/*
 * Runs an external detection step on an image and maps the returned name-value results onto a
 * BioResult by property name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base
{
	public class BioDetector
	{
		public Size CropSize { get; set; }
		public double EyesDistanceFromBottonMax { get; set; }
		public double EyesDistanceFromBottonMin { get; set; }
		public double FaceHeightMax { get; set; }
		public double FaceHeightMin { get; set; }
		public int LeftRightBackgroundUniformityPercentage { get; set; }
		public int LeftRightBackgroundUniformityTolerance { get; set; }

		public BioResult Detect(string path)
		{
			var parameters = new System.Collections.Generic.Dictionary<string, object>();
			var type = GetType();
			// Public properties of the runtime type, subclass ones included, are sent as invariant
			// strings; null values and collections are skipped.
			foreach (var property in type.GetProperties())
			{
				if (property.CanRead)
				{
					var value = property.GetValue(this, null);
					if (value is System.Collections.ICollection) continue;
					if (value != null)
					{
						var conv = TypeDescriptor.GetConverter(property.PropertyType);
						parameters[property.Name] = conv.ConvertToInvariantString(value);
					}
				}
			}

			// Set after the loop, so it overrides any property value sent under the same key.
			parameters["PathIn"] = path;
			var ret = CommonUtils.RunNeurotecTools("Detect", parameters);
			var bioResult = new BioResult();
			foreach (var item in ret)
			{
				var resultProperty = bioResult.GetType().GetProperty(item.Key);
				// Keys with no writable BioResult property are ignored. A value that fails to
				// convert is skipped, and the property keeps its default.
				if (resultProperty == null || !resultProperty.CanWrite) continue;
				var conv = TypeDescriptor.GetConverter(resultProperty.PropertyType);
				try
				{
					resultProperty.SetValue(bioResult, conv.ConvertFromInvariantString(ret[resultProperty.Name]), null);
				}
				catch (Exception)
				{
				}
			}

			// False when TaskStatus is null or is any text other than Ok, ignoring letter case.
			bioResult.TaskStatusOk = string.Equals(bioResult.TaskStatus, "Ok", StringComparison.OrdinalIgnoreCase);
			bioResult.ImagePath = path;

			return bioResult;
		}
	}
}
