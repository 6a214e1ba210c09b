/*
 * Describes the Folder profile with a fixed id, the name Folder and nine editable properties. It
 * also supplies a factory that builds a FolderOutputProfile from the stored property table.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.Xpo;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Folder
{
	/// <summary>
	/// Summary description for FolderOutputProfileDescriptor.
	/// </summary>
	public class FolderOutputProfileDescriptor : OutputProfileDescriptor
	{
		public FolderOutputProfileDescriptor()
		{
		}

		#region Abstract implementation

		public override string UniqueId
		{ 
			get
			{
				return "7dd5ba8e-5747-4893-a3f5-98c06206b698";
			}
		}


		public override string Name
		{ 
			get
			{
				return "Folder";
			}
		}


		public override ProfilePropertyInfo[] GetCustomProperties()
		{
			// Each name must match a key read in the FolderOutputProfile constructor. The defaults
			// come from the same DefaultValues class, so a freshly created profile and a profile
			// with a key left unset behave the same. The Italian strings are the display labels.
			return new ProfilePropertyInfo[]{
            new ProfilePropertyInfo("Folder", "Cartella di destinazione", DefaultValues.Folder, true, ProfilePropertyType.Directory),
            new ProfilePropertyInfo("Pattern", "Modello sottocartelle", DefaultValues.Pattern, true, ProfilePropertyType.PathPattern),
            new ProfilePropertyInfo("QuantityOnFileName", "Quantità nel nome del file", DefaultValues.QuantityOnFileName, true, ProfilePropertyType.Boolean),
            new ProfilePropertyInfo("IgnoreAutoCorrection", "Ignora correzione automatica", DefaultValues.IgnoreAutoCorrection, true, ProfilePropertyType.Boolean),
            new ProfilePropertyInfo("IgnoreFitAndFill", "Ignora ritaglio/bordi bianchi", DefaultValues.IgnoreFitAndFill, true, ProfilePropertyType.Boolean),
            new ProfilePropertyInfo("AppendEnd", "Aggiungi _END al nome dell'ultimo file", DefaultValues.AppendEnd, true, ProfilePropertyType.Boolean),
            new ProfilePropertyInfo("RotationType", "Tipo di rotazione", DefaultValues.RotationType, true, ProfilePropertyType.RotationType),
            new ProfilePropertyInfo("DefaultDisplayFill", "Disegna il ritaglio di default", DefaultValues.DefaultDisplayFill, true, ProfilePropertyType.Boolean),
            new ProfilePropertyInfo("QuantityOnFileNameAtEnd", "Metti eventuale quantità alla fine del file", DefaultValues.QuantityOnFileNameAtEnd, true, ProfilePropertyType.Boolean)
			};
		}


		public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
		{
			// The name and the property table pass straight through; the profile falls back to its
			// defaults for any key absent from the table.
			return new FolderOutputProfile(name, customProperties);
		}
		#endregion
	}
}
