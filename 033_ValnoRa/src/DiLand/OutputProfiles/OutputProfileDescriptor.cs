using System.Collections;
using System.Windows.Forms;

namespace ValnoRa.DiLand.OutputProfiles
{
    /// <summary>
    /// Base class for all output profile descriptors
    /// </summary>
	public abstract class OutputProfileDescriptor
	{
		public abstract string UniqueId {get;}
		public abstract string Name {get;}

		/// <summary>
		/// Each descriptor is the factory for its profile. The name and custom properties are
		/// handed through to the new profile.
		/// </summary>
		public abstract OutputProfile CreateOutputProfile(string name, Hashtable customProperties);

		/// <summary>
		/// Null here means no custom properties, so callers must handle null rather than an empty
		/// array.
		/// </summary>
		public virtual ProfilePropertyInfo[] GetCustomProperties()
		{
			return null;
		}
		
		public virtual ProfilePropertyInfo[] GetProductCustomProperties()
		{
			return null;
		}

		public virtual bool GetDefaultVisible()
		{
			return true;
		}

        public virtual bool IsWindowsPrinter()
        {
            return false;
        }

		/// <summary>
		/// Determines how will DiLand szt file parsed.
		/// For some types of output profiles, it is impossible to start export order process
		/// here is all lines are not prepared for export.
		/// This happens if parsing is done previos to export in the other soft, as E-Orders.
		/// </summary>
		/// <returns>
		/// true, if all lines are fully parsed and no need to re-parsing it on the first step of export,
		/// false, otherwise.
		/// </returns>
		public virtual bool PrepareAllLinesBeforeProcess()
		{
			return true;
		}
	}
}
