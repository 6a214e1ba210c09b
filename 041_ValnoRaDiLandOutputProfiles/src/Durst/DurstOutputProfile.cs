/*
 * Copies each prepared image of an order into one destination folder, putting the line quantity
 * into the file name. The folder comes from the custom properties at construction, falling back to
 * C:\Durst. ExportOrder looks the order up by its Guid key, creates the folder if needed and
 * copies line by line. An id with no matching order exports nothing.
 */
using System;
using System.Collections;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Durst
{
	/// <summary>
	/// Summary description for DurstOutputProfile.
	/// </summary>
	public sealed class DefaultValues
	{
		public const string Folder = @"C:\Durst";

		private DefaultValues()
		{
		}
	}

	[OutputProfile(typeof(DurstOutputProfileDescriptor))]
	public class DurstOutputProfile : OutputProfile
	{
		private string folder = string.Empty;

		public DurstOutputProfile(string name, Hashtable customProperties) : base (name, customProperties)
		{
			folder = DictionaryHelper.GetString(customProperties, "Folder", DefaultValues.Folder);
		}


		#region Methods

		public override void ExportOrder(DevExpress.Xpo.Session session, string orderId)
		{
			Order order = session.GetObjectByKey(typeof (Order), new Guid(orderId)) as Order;
			if (order != null)
			{
				CommonHelper.CreateDirectoryIfNeed(folder);

				string src, oFilename, ext, dst;
				foreach (OrderLine line in order.GetOrderLines())
				{
					src = line.Prepare();
					oFilename = Path.GetFileNameWithoutExtension(src);
					ext = Path.GetExtension(src);
					// For a prepared file photo.jpg with Quantity 3 the target is photo.3.jpg.
					// Because the copy overwrites, a file of that name from an earlier export is
					// replaced.
					dst = Path.Combine(folder, oFilename + "." + System.Convert.ToString(line.Quantity) + ext);
					// The copy reads the path that Prepare returned, the same path the name
					// comes from.
					File.Copy(src, dst, true);
				}
			}
		}

        #endregion
	}
}
