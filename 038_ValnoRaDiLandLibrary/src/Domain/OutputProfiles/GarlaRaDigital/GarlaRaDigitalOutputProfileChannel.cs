/*
 * Adds to a profile channel a Code custom property, which the job writes as the format code of
 * every page block. It also limits the paper types a channel offers, based on its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GarlaRaDigital
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class GarlaRaDigitalOutputProfileChannel : OutputProfileChannel
    {
        public GarlaRaDigitalOutputProfileChannel(Session session) : base(session)
        {
        }

        [NonPersistent]
        [Exportable]
        [DomainField("Codice", DomainFieldType.String)]
        public string Code
        {
            get { return GetCustomPropertyValue<string>("Code", null); }
            set { SetCustomPropertyValue("Code", value); }
        }


        /// <summary>
        /// The single name matches the key used by Code.
        /// </summary>
        public override string GetCustomFields()
        {
            return "Code";
        }

        /// <summary>
        /// Glossy and Matte are always offered. Velvet is added only when the channel Name matches
        /// a listed size, ignoring case, so "30X40" qualifies and "13x18" does not. These are the
        /// same three types the job can map to finishing codes.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes()
        {

            var velvetSizes = new[]
                                  {
                                      "18x27", "20x30", "24x30", "30x30", "30x40", "30x45", "30x50", "30x60", "30x70",
                                      "30x80", "30x90", "40x50", "40x60", "50x70", "50x75", "50x80"
                                  };

            var toReturn = new List<PaperType>() { PaperType.Glossy, PaperType.Matte };

            if (velvetSizes.Select(x => x.ToLowerInvariant()).Contains(Name.ToLowerInvariant()))
            {
                toReturn.Add(PaperType.Velvet);
            }

            return toReturn;
        }
    }
}
