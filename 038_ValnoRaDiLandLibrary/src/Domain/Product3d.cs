/*
 * Defines a 3D product as a session-bound persistent object. It carries a material presentation
 * category, a mandatory output directory, and maximum extents along X, Y and Z in centimetres.
 * Reads and writes go through the base class's property accessors, each keyed by the property's
 * own name.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    [CreableType("Prodotto 3d")]
    [DomainObject("Prodotto 3d", "Name", "Name")]
    public class Product3d : GenericProduct
    {
        public Product3d(DevExpress.Xpo.Session session) : base(session) { }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
        public PresentationCategory MaterialPresentationCategory
        {
            get => GetPropertyValue<PresentationCategory>(nameof(MaterialPresentationCategory));
            set => SetPropertyValue(nameof(MaterialPresentationCategory), value);
        }

        [DomainField("S_Config_OutputProfiles_Minilab_Destination", DomainFieldType.Directory, Mandatory = true)]
        [Exportable(Overwrite = false)]
        [DevExpress.Xpo.NonPersistent]
        public string Destination
        {
            // Because the property is marked NonPersistent, XPO maps no column for it, so the
            // value goes through the custom-property accessors instead, with null passed as the
            // getter's default.
            get => GetCustomPropertyValue<string>(nameof(Destination), null);
            set => SetCustomPropertyValue(nameof(Destination), value);
        }

        /// <summary>
        /// The setter applies no bounds of its own, so zero or negative sizes are stored as given.
        /// </summary>
        [DomainField("Ingombro massimo X in cm", DomainFieldType.Double)]
        [Exportable]
        public double MaxSizeXInCm
        {
            get => GetPropertyValue<double>(nameof(MaxSizeXInCm));
            set => SetPropertyValue(nameof(MaxSizeXInCm), value);
        }

        [DomainField("Ingombro massimo Y in cm", DomainFieldType.Double)]
        [Exportable]
        public double MaxSizeYInCm
        {
            get => GetPropertyValue<double>(nameof(MaxSizeYInCm));
            set => SetPropertyValue(nameof(MaxSizeYInCm), value);
        }

        [DomainField("Ingombro massimo Z in cm", DomainFieldType.Double)]
        [Exportable]
        public double MaxSizeZInCm
        {
            get => GetPropertyValue<double>(nameof(MaxSizeZInCm));
            set => SetPropertyValue(nameof(MaxSizeZInCm), value);
        }

        /// <summary>
        /// These names are plain strings rather than nameof, so renaming a property without editing
        /// this list leaves them out of step.
        /// </summary>
        public override string GetFields() => "Name,MaxSizeXInCm,MaxSizeYInCm,MaxSizeZInCm,Destination";

        protected override string GetDefaultIconName() => "Product3d.png";
    }
}
