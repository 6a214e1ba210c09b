/*
 * Persists an output profile: its name, description, processing flags, seven numeric image
 * adjustments, a link to an OutputProfileType and an aggregated collection of ProductOutputProfile
 * links. Static helpers query stored profiles through XPO collections. The type's descriptor
 * supplies the list of custom property definitions. Custom1 to Custom10 read and write
 * CustomProperties by position in that list, and FillWithErrors validates against the same list
 * plus the descriptor's product-level list. A static cache keyed by Oid holds adapter objects
 * built from the descriptor, and it is emptied whenever any profile reloads its changes.
 */
using System.Collections;
using ValnoRa.Common;
using ValnoRa.DiLand.OutputProfiles;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Domain
{
	public class OutputProfile : ComplexObject
	{
		private string name = string.Empty;
		private string description = string.Empty;
        private bool autoProcess = false;
        private bool requireProcessConfirmation = false;

        /// <summary>
        /// Colour and tone adjustment values, all starting at 0 and exposed through plain get/set
        /// properties below.
        /// </summary>
        private double brightness = 0;
        private double contrast = 0;
        private double saturation = 0;
        private double red = 0;
        private double green = 0;
        private double blue = 0;
        private double gamma = 0;

        private OutputProfileType outputProfileType;
        
        /// <summary>
        /// Builds an unfiltered XPO collection over every stored profile and returns its Count, so
        /// the result covers all profiles regardless of type.
        /// </summary>
        public static int CountOutProfs()
		{
            return new XPCollection(typeof(OutputProfile)).Count;
        }

		public static XPCollection GetOutputProfiles()
		{
            // Null criteria means no filter; the third argument sorts the whole set by Name
            // ascending.
            return new XPCollection(typeof(OutputProfile), null, new SortProperty("Name", DevExpress.Xpo.DB.SortingDirection.Ascending));
		}

		/// <summary>
		/// Returns the only profile of the given type when exactly one exists, ignoring the name.
		/// Otherwise it returns the single profile of that type whose name matches
		/// case-insensitively. No profiles, no matching name, or two or more matching names all
		/// give null. Example: a type with profiles A and B and name "b" gives B; with A, B and a
		/// second "B" it gives null.
		/// </summary>
		public static OutputProfile GetUniqueOutputProfileByOutputProfileTypeIdOrName(string outProfTypeId,string name)
		{
            OutputProfile result = null;
			XPCollection outProfs = new XPCollection(typeof(OutputProfile),new BinaryOperator("OutputProfileType",outProfTypeId));
            if (outProfs.Count == 1)
                result = outProfs[0] as OutputProfile;
            else
            {
                foreach (OutputProfile outprof in outProfs)
                {
                    if (string.Compare(outprof.Name, name, true) == 0)
                    {
                        if (result == null)
                            result = outprof;
                        else
                        {
                            // A second name match makes the answer ambiguous, so null is returned
                            // and the scan stops.
                            result = null;
                            break;
                        }
                    }
                }
            }
            return result;
		}

        public string Name
        {
            get 
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public bool AutoProcess
        {
            get
            {
                return autoProcess;
            }
            set
            {
                autoProcess = value;
            }
        }

        public bool RequireProcessConfirmation
        {
            get
            {
                return requireProcessConfirmation;
            }
            set
            {
                requireProcessConfirmation = value;
            }
        }

        [Association("OutputProfileType-OutputProfile")]
        public OutputProfileType OutputProfileType
        {
            get
            {
                return outputProfileType;
            }
            set
            {
                outputProfileType = value;
            }
        }

        /// <summary>
        /// Aggregated association, so the ProductOutputProfile links are owned by this profile;
        /// CanDelete, CanRemoveProduct and FillWithErrors all walk this collection.
        /// </summary>
        [Aggregated, Association("OutputProfile-ProductOutputProfile", typeof(ProductOutputProfile))]
        public XPCollection ProductOutputProfiles
        {
            get
            {
                return GetCollection("ProductOutputProfiles");
            }
        }

        /// <summary>
        /// Gives an empty string instead of null when no type is assigned.
        /// </summary>
        public string OutProfTypeName
        {
            get
            {
                if (outputProfileType != null)
                {
                    return outputProfileType.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Objects not yet saved show a fixed placeholder caption rather than their current Name.
        /// </summary>
        public override string Caption
        {
            get
            {
                if (!IsNewObject)
                {
                    return Name;
                }
                else
                {
                    return "Senza nome";
                }
            }
        }

        public double Brightness
        {
            get { return brightness; }
            set { brightness = value; }
        }

        public double Contrast
        {
            get { return contrast; }
            set { contrast = value; }
        }

        public double Saturation
        {
            get { return saturation; }
            set { saturation = value; }
        }

        public double Red
        {
            get { return red; }
            set { red = value; }
        }

        public double Green
        {
            get { return green; }
            set { green = value; }
        }

        public double Blue
        {
            get { return blue; }
            set { blue = value; }
        }

        public double Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }

		/// <summary>
		/// Shared by all profiles and keyed by Oid. Entries are added only on a miss in
		/// GetOutputProfileAdapter and removed only by Clear in ReloadChanges.
		/// </summary>
		public static Hashtable CachedOutputProfileAdapters = new Hashtable();

		/// <summary>
		/// Returns the cached adapter for this profile, or builds one from the type's descriptor
		/// using the current Name and CustomProperties and caches it. Later edits to Name or
		/// CustomProperties do not reach an adapter that is already cached until some profile calls
		/// ReloadChanges. OutputProfileType must be set.
		/// </summary>
		public ValnoRa.DiLand.OutputProfiles.OutputProfile GetOutputProfileAdapter()
		{
			ValnoRa.DiLand.OutputProfiles.OutputProfile result = CachedOutputProfileAdapters[Oid] as ValnoRa.DiLand.OutputProfiles.OutputProfile;
			if (result == null)
			{
				result = OutputProfileType.OutputProfileDescriptor.CreateOutputProfile(Name, CustomProperties);
				CachedOutputProfileAdapters.Add(Oid, result);
			}
			return result;
		}

	    /// <summary>
	    /// Deletion is refused as soon as one owned product link refuses it; a profile with no
	    /// links can be deleted.
	    /// </summary>
	    public override bool CanDelete()
	    {
	        foreach (ProductOutputProfile item in ProductOutputProfiles)
	        {
                if (!item.CanDelete())
                {
                    return false;
                }
	        }
            return true;
	    }

        /// <summary>
        /// Only the first link whose Product equals p by == decides. If no link refers to p,
        /// removal is allowed.
        /// </summary>
        public bool CanRemoveProduct(Product p)
        {
            foreach (ProductOutputProfile item in ProductOutputProfiles)
            {
                if (item.Product == p)
                {
                    return item.CanDelete();
                }
            }
            return true;
        }

        /// <summary>
        /// Collects validation messages into errors. The opening loop writes each
        /// descriptor-defined custom property back with its own read value. This stores the
        /// descriptor default for any key not yet present, so the mandatory checks below see
        /// defaults as set values.
        /// </summary>
        protected override void FillWithErrors(ArrayList errors)
        {
            for (int i = 0; i < OutputProfileType.OutputProfileDescriptor.GetCustomProperties().Length; i++)
            {
                SetByIndex(i, GetByIndex(i));
            }

            if (!Name.IsValidString())
            {
                errors.Add("Il nome è obbligatorio.");
            }

            ProfilePropertyInfo[] ppis = OutputProfileType.OutputProfileDescriptor.GetCustomProperties();
            if (ppis != null)
            {
                foreach (ProfilePropertyInfo ppi in ppis)
                {
                    if (ppi.Mandatory)
                    {
                        // The null default means a missing key yields null, which fails
                        // IsValidString and adds the message.
                        string val = CustomProperties.GetString(ppi.Name, null);
                        if (!val.IsValidString())
                        {
                            errors.Add("Il parametro '" + ppi.Caption + "' è obbligatorio.");
                        }
                    }
                }
            }

            // Product-level definitions are checked against each owned link's own
            // CustomProperties. A missing mandatory value adds one message per link, naming that
            // link's product.
            ppis = OutputProfileType.OutputProfileDescriptor.GetProductCustomProperties();
            if (ppis != null)
            {
                foreach (ProductOutputProfile product in ProductOutputProfiles)
                {
                    foreach (ProfilePropertyInfo ppi in ppis)
                    {
                        if (ppi.Mandatory)
                        {
                            string val = product.CustomProperties.GetString(ppi.Name, null);
                            if (!val.IsValidString())
                            {
                                errors.Add("Il parametro '" + ppi.Caption + "' della lavorazione '" + product.Product.Description + "' è obbligatorio.");
                            }
                        }
                    }
                }
            }
        }

        public override void ReloadChanges()
        {
            // Clears the cache for every profile, not just this one, so adapters are rebuilt from
            // reloaded data on next use.
            CachedOutputProfileAdapters.Clear();
            base.ReloadChanges();
        }

        protected override void InitializeClonedObject(SimpleObject clonedObject)
        {
            base.InitializeClonedObject(clonedObject);

            // The clone's product links are emptied after base initialization, so the copy starts
            // with no ProductOutputProfile entries.
            OutputProfile outProfClone = (OutputProfile)clonedObject;
            XpoHelper.ClearCollection(outProfClone.ProductOutputProfiles);
        }

        /// <summary>
        /// The index is a position in the descriptor's custom property list. A key missing from
        /// CustomProperties yields that definition's DefaultValue, and an index at or past the list
        /// length throws.
        /// </summary>
        private object GetByIndex(int index)
        {
            ProfilePropertyInfo[] ppis = OutputProfileType.OutputProfileDescriptor.GetCustomProperties();
            ProfilePropertyInfo ppi = ppis[index];
            return CustomProperties.GetObject(ppi.Name, ppi.DefaultValue);
        }

        private void SetByIndex(int index, object obj)
        {
            ProfilePropertyInfo[] ppis = OutputProfileType.OutputProfileDescriptor.GetCustomProperties();
            CustomProperties[ppis[index].Name] = obj;
        }

        /// <summary>
        /// Custom1 to Custom10 map to positions 0 to 9; they are not persisted themselves but read
        /// and write CustomProperties.
        /// </summary>
        [NonPersistent]
        public object Custom1 { get { return GetByIndex(0); } set { SetByIndex(0, value); } }

        [NonPersistent]
        public object Custom2 { get { return GetByIndex(1); } set { SetByIndex(1, value); } }

        [NonPersistent]
        public object Custom3 { get { return GetByIndex(2); } set { SetByIndex(2, value); } }

        [NonPersistent]
        public object Custom4 { get { return GetByIndex(3); } set { SetByIndex(3, value); } }

        [NonPersistent]
        public object Custom5 { get { return GetByIndex(4); } set { SetByIndex(4, value); } }

        [NonPersistent]
        public object Custom6 { get { return GetByIndex(5); } set { SetByIndex(5, value); } }

        [NonPersistent]
        public object Custom7 { get { return GetByIndex(6); } set { SetByIndex(6, value); } }

        [NonPersistent]
        public object Custom8 { get { return GetByIndex(7); } set { SetByIndex(7, value); } }

        [NonPersistent]
        public object Custom9 { get { return GetByIndex(8); } set { SetByIndex(8, value); } }

        [NonPersistent]
        public object Custom10 { get { return GetByIndex(9); } set { SetByIndex(9, value); } }
	}
}
