using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.OutputProfiles
{
    /// <summary>
    /// Base class for all output profiles
    /// </summary>
	public abstract class OutputProfile
	{
		/// <summary>
		/// A family code of 1000 or more counts as an error, 1 to 999 as a warning, and 0 as
		/// neither.
		/// </summary>
		private const int firstErrorCode = 1000;

		private string name = "";
		private Hashtable customProperties;
		private long errorCode = 0;
		private WaitHandle stopEvent = null;
		private bool isExportOrderHalted = false;
		private bool refreshCalled = false;

		public OutputProfile(string name, Hashtable customProperties)
		{
			this.name = name;
			this.customProperties = customProperties;
		}

		public string Name
		{
			get { return name; }
		}

		public int FamilyErrorCode
		{
			get { return GetFamilyErrorCode(errorCode); }
		}

		public long ErrorCode
		{
			get { return errorCode; }
		}

		public string ErrorDescription
		{
			get { return GetErrorDescription(errorCode); }
		}

		public bool Stopped
		{
			get
			{
				// With no registered stop event the profile never reports stopped. WaitOne(0)
				// polls the handle without blocking.
				return (stopEvent != null) && (stopEvent.WaitOne(0, false));
			}
		}

		/// <summary>
		/// The base maps every code to family 0, so a profile that does not override this never
		/// reports errors or warnings.
		/// </summary>
		protected virtual int GetFamilyErrorCode(long errorCode)
		{
			return 0;
		}

		protected virtual string GetErrorDescription(long errorCode)
		{
			return string.Empty;
		}

		/// <summary>
		/// Only the latest code is kept. FamilyErrorCode and ErrorDescription are worked out from
		/// it on every read.
		/// </summary>
		protected void RegisterError(long errorCode)
		{
			this.errorCode = errorCode;
		}

		public virtual void Open()
		{
		}

		public virtual void Close()
		{
		}

        public abstract void ExportOrder(Session session, string orderId);

        /// <summary>
        /// Available only while prints remain and the family code is below the error threshold, so
        /// warnings do not block it. For example, family 1500 makes the profile unavailable but 200
        /// does not.
        /// </summary>
        public virtual bool IsAvailable()
		{
			return GetRemainingPrints() > 0 && FamilyErrorCode < firstErrorCode;
		}

		public bool HasErrors
		{
			get { return FamilyErrorCode >= firstErrorCode; }
		}

		public bool HasWarnings
		{
			get { return FamilyErrorCode > 0 && FamilyErrorCode < firstErrorCode; }
		}

		/// <summary>
		/// The flag is set only after RefreshInternal returns, so if RefreshInternal throws,
		/// RefreshIfNeed will try again.
		/// </summary>
		public void Refresh()
		{
			RefreshInternal();
			refreshCalled = true;
		}

		protected virtual void RefreshInternal()
		{
		}

		/// <summary>
		/// Refreshes at most once, unless Refresh is called directly.
		/// </summary>
		public void RefreshIfNeed()
		{
			if (!refreshCalled) {
				Refresh();
			}
		}

		public virtual bool IsProductAvailable(Hashtable customProperties)
		{
			return IsAvailable();
		}

		/// <summary>
		/// int.MaxValue stands for no limit, which keeps IsAvailable true for profiles that do not
		/// count prints.
		/// </summary>
		public virtual int GetRemainingPrints()
		{
			return int.MaxValue;
		}

		public virtual int GetProductRemainingPrints(Hashtable customProperties)
		{
			return int.MaxValue;
		}

		public virtual bool RequestEvenImages(Hashtable customProperties)
		{
			return false;
		}

		public override string ToString()
		{
			return Name;
		}
		#region --Print Now--
		/// <summary>
		/// This is the method returns all of the custom propeties from the products file
		/// </summary>
		/// <param name="path">Full path of the file containing the custom properties</param>
		/// <returns>The array of properties</returns>
		public virtual ProfileProductInfo[] GetProfileProducts(string path)
		{
			return null;
		}
		/// <summary>
		/// This is a method that returns all custom properties from the product file in the default path
		/// </summary>
		/// <returns>The array of custom properties</returns>
		public ProfileProductInfo[] GetProfileProducts()
		{
			string path = GetDefaultProductsFullPath();
			return GetProfileProducts(path);
		}
		/// <summary>
		/// This is a method that return true if the users wants to print NOW
		/// </summary>
		/// <returns>True for printing NOW</returns>
		public virtual bool PrintNow()
		{
			return true;
		}
		/// <summary>
		/// This is a method that returns the default print type as defined in the profile descriptor
		/// </summary>
		/// <returns>The integer constant representing the requested print type</returns>
		public virtual int DefaultPrintType()
		{
			return 0;
		}
		/// <summary>
		/// This is a method that returns the type of print in file
		/// </summary>
		/// <returns>The integer constant representing the printing type</returns>
		public virtual int ConvertDefaultPrintTypeTo()
		{
			return 0;
		}
		public virtual string GetDisplayedNumber(int orderNumber)
		{
			return Convert.ToString(orderNumber);
		}
		public virtual String GetProductsFileName()
		{
			return null;
		}
		/// <summary>
		/// Returns null when the profile has no products file. Otherwise the name is resolved under
		/// the Data folder beside the executable.
		/// </summary>
		public String GetDefaultProductsFullPath()
		{
			String path = GetProductsFileName();
			if (path != null) 			
				return CommonHelper.CombinePaths(Application.StartupPath, "Data", path);
			else
				return null; 
		}
		public virtual bool SupportsFitAndFill()
		{
			return false;
		}
		public virtual bool SupportsMultiProduct()
		{
			return false;
		}
		public virtual bool SupportsAutoColor()
		{
			return false;
		}
		public virtual bool DefaultDisplayFill()
		{
			return false;
		}
		#endregion
		/// <summary>
		/// Replaces any handle registered earlier. Stopped reads from the one set here.
		/// </summary>
		public void RegisterStopEvent(WaitHandle stopEvent)
		{
			this.stopEvent = stopEvent;
		}

		public bool IsExportOrderHalted
		{
			get { return isExportOrderHalted; }
			set { isExportOrderHalted = value; }
		}
        #region --Variable Size--
		/// <summary>
		/// This is used for variable size profile type, the method returns the maximum size for the profile type
		/// </summary>
		/// <returns>The size object representing the size of the profile (Width x Height)</returns>
		public virtual Size GetVariableMaxSize()
		{
			return Size.Empty;
		}
		#endregion
    }
}
