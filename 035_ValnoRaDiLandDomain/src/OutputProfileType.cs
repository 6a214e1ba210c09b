using System;
using DevExpress.Xpo;
using ValnoRa.DiLand.OutputProfiles;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// An output profile plug-in known to the database: keyed by its descriptor's UniqueId, it
	/// keeps the descriptor's type so the descriptor can be made again after loading.
	/// </summary>
	public class OutputProfileType : XPBaseObject
	{
		[Key]
		public string Oid;

		private string name = string.Empty;
		[Persistent("DescriptorType")]
		private string descriptorType;
		private OutputProfileDescriptor outputProfileDescriptor;

		public OutputProfileType() : base()
		{
		}

		public OutputProfileType(OutputProfileDescriptor descriptor) : base()
		{
			Oid = descriptor.UniqueId;
			name = descriptor.Name;
			OutputProfileDescriptor = descriptor;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[NonPersistent]
		public OutputProfileDescriptor OutputProfileDescriptor
		{
			get
			{
				if (outputProfileDescriptor == null)
				{
					outputProfileDescriptor = (OutputProfileDescriptor)Activator.CreateInstance(Type.GetType(descriptorType, true));
				}
				return outputProfileDescriptor;
			}
			set
			{
				outputProfileDescriptor = value;
				descriptorType = value.GetType().AssemblyQualifiedName;
			}
		}

		[Association("OutputProfileType-OutputProfile", typeof(OutputProfile))]
		public XPCollection OutputProfiles
		{
			get { return GetCollection("OutputProfiles"); }
		}
	}
}
