/*
 * Configures the transfer of orders to the SelvaLor lab. The account code, user name, password and
 * configuration code live in the profile's custom property store rather than in mapped columns,
 * and the jobs this profile creates read them back. Upload collects the keys of transferible
 * orders into one SelvaLorUploadOrdersJob. Each envelope is then processed by
 * SelvaLorProcessOrderEnvelopeJob, and lines use SelvaLorOutputProfileChannel. When the
 * configuration code matches the home configuration name, envelope numbers come from a
 * process-wide seconds counter instead of the base numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor
{
    /// <summary>
    /// Output profile for the SelvaLor lab; account settings are custom properties, so they need no
    /// columns of their own.
    /// </summary>
    [CreableType("SelvaLor", FeatureName = "SelvaLor")]
    [DevExpress.Xpo.MapInheritance(DevExpress.Xpo.MapInheritanceType.ParentTable)]
	public class SelvaLorOutputProfile : TransferOrderOutputProfile
	{
	    #region Constructors and Destructors

	    public SelvaLorOutputProfile(DevExpress.Xpo.Session session) : base(session)
	    {
	    }

        #endregion

        #region Public Properties

        /// <summary>
        /// Stored under the custom property key "AccountCode" and null while unset; the key must
        /// stay in step with the list that GetCustomFields returns.
        /// </summary>
        [Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfile_SelvaLor_AccountCode", DomainFieldType.String)]
        [DevExpress.Xpo.NonPersistent]
		public string AccountCode
		{
			get
			{
                return GetCustomPropertyValue<string>("AccountCode", null);
			}
			set
			{
                SetCustomPropertyValue("AccountCode", value);
			}
		}

	    public override bool ComposeAllPagesBeforeProcess
	    {
	        get
	        {
	            return false;
	        }
	    }

        [Exportable(Overwrite = false)]
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_OutputProfile_SelvaLor_ConfigurationCode", DomainFieldType.String)]
        public string ConfigurationCode
        {
            get
            {
                return GetCustomPropertyValue<string>("ConfigurationCode", null);
            }
            set
            {
                SetCustomPropertyValue("ConfigurationCode", value);
            }
        }


        [DevExpress.Xpo.NonPersistent]
		[DomainField("S_Config_OutputProfile_SelvaLor_Password", DomainFieldType.PasswordWithConfirmation)]
		[Exportable(Overwrite = false)]
		public string Password
		{
			get
			{
                return GetCustomPropertyValue<string>("Password", null);
			}
			set
			{
                SetCustomPropertyValue("Password", value);
			}
		}

	    public override bool ProcessRemotely
	    {
	        get
	        {
	            return true;
	        }
	    }

        public override bool SupportsOrderTransfer
	    {
	        get
	        {
	            return true;
	        }
	    }

        [DevExpress.Xpo.NonPersistent]
		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfile_SelvaLor_UserName", DomainFieldType.String)]
		public string UserName
		{
			get
			{
				return GetCustomPropertyValue<string>("UserName",null);
			}
			set
			{
				SetCustomPropertyValue("UserName", value);
			}
		}

	    #endregion

	    #region Properties
	    /// <summary>
	    /// Makes the same case-insensitive comparison with the home configuration name that
	    /// FormatEnvelopeNumber makes inline.
	    /// </summary>
	    private bool IsHome
        {
            get
            {
                return string.Equals(this.ConfigurationCode, DomainGlobal.HomeConfigurationName, StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion

        #region constants
        /// <summary>
        /// Shared by every instance in the process and read or written only under
        /// secondsCounterLocker; it starts again from 0 whenever the process starts.
        /// </summary>
        private static int secondsCounter = 0;
        private static readonly object secondsCounterLocker = new object();
        /// <summary>
        /// Key under which this profile's configuration hash is kept in ObjectHashRegistry.
        /// </summary>
        public const string SelvaLorConfigurationHashKey = "SelvaLorConfiguration";

        #endregion

        #region Public Methods

        #region Delete

        /// <summary>
        /// The base deletion logic runs first, and only then is the hash registered under
        /// SelvaLorConfigurationHashKey replaced.
        /// </summary>
        protected override void OnDeleting()
        {
            base.OnDeleting();
            ObjectHashRegistry.UpdateHash(SelvaLorConfigurationHashKey, "");
        }
        #endregion

        public override void AfterConstruction()
		{
			base.AfterConstruction();
			this.Name = "SelvaLor";
		}

		public override bool ApplyWhiteBorders()
		{
			return false;
		}

		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			return true;
		}

		public override bool CanEnlarge()
		{
			return false;
		}

		public override bool CanReduce()
		{
			return true;
		}

		/// <summary>
		/// Comma-separated names with no spaces; each one matches a key that the property getters
		/// above pass to GetCustomPropertyValue.
		/// </summary>
		public override string GetCustomFields()
		{
			return "AccountCode,UserName,Password,ConfigurationCode";
		}

		/// <summary>
		/// The download job receives the account and configuration codes; the user name and
		/// password are not passed to it.
		/// </summary>
		public override Job GetDownloadUpdatesFromServerJob()
		{
			return new DownloadSelvaLorUpdatesFromServerJob(this.AccountCode,this.ConfigurationCode, null);
		}

        public override Type GetOutputProfileChannelType()
        {
            return typeof (SelvaLorOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new SelvaLorProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        /// <summary>
        /// Always returns a list holding exactly one job; when no order is transferible after
        /// safeDelay, that job simply gets an empty key list.
        /// </summary>
        public override ICollection<Job> GetUploadOrdersJobs(TimeSpan safeDelay)
		{
			List<Job> jobs = new List<Job>();

			var ids = GetTransferibleOrders(safeDelay).Select(x => x.Oid).Cast<object>().ToList();
			var uploadJob = new SelvaLorUploadOrdersJob(ids);
			jobs.Add(uploadJob);

		    return jobs;
		}

        /// <summary>
        /// In the home configuration the number is a multiple of 20 that rises by at least 20 on
        /// each call within the process; any other configuration uses the base numbering.
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            if (string.Equals(this.ConfigurationCode, DomainGlobal.HomeConfigurationName, StringComparison.OrdinalIgnoreCase))
            {
                // Serializes the read-modify-write of the shared counter, so concurrent calls in
                // one process never receive the same value.
                lock (secondsCounterLocker)
                {
                    var secondsFromDate = DateTime.Now - new DateTime(2016, 1, 1);
                    int value;
                    // TryParse fails once the truncated seconds no longer fit in an int, and the
                    // method then falls through to base numbering.
                    if (int.TryParse(Math.Truncate(secondsFromDate.TotalSeconds).ToString(), out value))
                    {
                        if (value > 0)
                        {
                            // Example: value 1234567 gives candidate 1234560; the counter goes
                            // from 0 to 20, then jumps to 1234560; an immediate second call gives
                            // 1234580.
                            var valueCandidate = (value - (value % 20));
                            secondsCounter += 20;
                            if (valueCandidate > secondsCounter)
                                secondsCounter = valueCandidate;
                        }
                        // When value is not positive, the counter is returned without being
                        // advanced.
                        return secondsCounter.ToString();
                    }
                }
            }
            return base.FormatEnvelopeNumber(candidateNumber);
        }

	    /// <summary>
	    /// When the base comparison fails, a node whose Sys_Type is exactly this class's full name
	    /// still counts as the same object, provided the session holds exactly one profile of that
	    /// type. An imported SelvaLor profile therefore matches the single existing one.
	    /// </summary>
	    public override bool IsSameObjectComparedToNode(System.Xml.Linq.XElement node)
        {
            var result = base.IsSameObjectComparedToNode(node);
            if (!result)
            {
                var sysType = node.Attribute("Sys_Type").Value;
                var type = Type.GetType(sysType);
                if (sysType.Equals(this.GetType().FullName))
                {
                    int sameTypeCount = DomainHelper.GetOutputProfiles(Session).Where(x => type.FullName.Equals(x.GetType().FullName)).Count();
                   if (sameTypeCount == 1)
                       result = true;
                }
            }
            return result;
        }

        #endregion
    }
}
