/*
 * Persists a named product entry that links to an output profile channel or, by key, to a print
 * product, and builds its display header from whichever link is set. The header text is the name
 * itself in inch mode, or the name converted to centimetres.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_Products_SingularName", "Name,DefaultOutputProfileName,DefaultOutputProfileChannelName", "DisplayOrder")]
    public class SolnovexProduct : DomainObject
    {
        public SolnovexProduct(Session session)
            : base(session)
        {
        }

        public int DisplayOrder
        {
            get { return GetPropertyValue<int>("DisplayOrder"); }
            set { SetPropertyValue<int>("DisplayOrder", value); }
        }

        /// <summary>
        /// When PrintProduct is set, it is parsed as an integer key, so a value that isn't a number
        /// makes Int32.Parse throw. If no Product exists under that key, the header falls back to
        /// the channel-based text, or to the bare name when there is no channel.
        /// </summary>
        public string Header
        {
            get
            {
                if (PrintProduct.HasContent())
                {
                    var product = Session.GetObjectByKey<Product>(Int32.Parse(PrintProduct));
                    if (product != null)
                    {
                        return NameInCentimetersOrInches + " - " + product.Name + " (" + product.DefaultOutputProfileChannel.OutputProfileName + ")";
                    }
                }

                if (OutputProfileChannel == null)
                {
                    return NameInCentimetersOrInches;
                }
                else
                {
                    return NameInCentimetersOrInches + " - " + OutputProfileChannel.NameInCentimetersOrInches + " (" + OutputProfileChannel.OutputProfileName + ")";
                }
            }
        }

        [DomainField("S_Config_OrderableObjects_Name", DomainFieldType.ReadOnlyString)]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        public string NameInCentimetersOrInches
        {
            get
            {
                // DomainHelper.ShowNameInInches decides between returning the stored name as it is
                // and converting it to centimetres.
                var value = Name;
                if (DomainHelper.ShowNameInInches)
                {
                    return value;
                }
                else
                {
                    return DomainHelper.RenameToCentimeters(value);
                }
            }
        }

        [DomainField("S_Config_Products_DefaultOutputProfileChannel", DomainFieldType.NullableOutputProfileChannel)]
        [Association]
        public OutputProfileChannel OutputProfileChannel
        {
            get { return GetPropertyValue<OutputProfileChannel>("OutputProfileChannel"); }
            set { SetPropertyValue<OutputProfileChannel>("OutputProfileChannel", value); }
        }

        [DomainField("S_Config_Products_SingularName", DomainFieldType.SinglePrintProduct)]
        public string PrintProduct
        {
            get { return GetPropertyValue<string>("PrintProduct"); }
            set { SetPropertyValue<string>("PrintProduct", value); }
        }

        /// <summary>
        /// Must be unique across all rows, so two entries with the same ProductID cannot both be
        /// saved.
        /// </summary>
        [Indexed(Unique = true)]
        public string ProductID
        {
            get { return GetPropertyValue<string>("ProductID"); }
            set { SetPropertyValue<string>("ProductID", value); }
        }

        /// <summary>
        /// The channel field is offered for editing only when a channel is set and no print product
        /// is chosen. Otherwise only the name and the print product are listed.
        /// </summary>
        public override string GetFields()
        {
			if (OutputProfileChannel != null && PrintProduct.IsNullOrEmpty())
			{
				return "Name,PrintProduct,OutputProfileChannel";
			}
			else
			{
            	return "Name,PrintProduct";
			}
        }
    }
}
