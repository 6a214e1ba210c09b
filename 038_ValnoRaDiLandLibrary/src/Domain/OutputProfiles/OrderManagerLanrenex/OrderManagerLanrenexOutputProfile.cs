namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.OrderManagerLanrenex
{
    using global::DevExpress.Xpo;
    using global::Org.Mentalis.Files;
    using global::ValnoRa.Base.IO;
    using global::ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;

    /// <summary>
    /// The folder output profile that takes the orders of a Lanrenex order manager set-up: one channel
    /// for each print format of its formats.ini that names an output profile and a size (DimW, DimH in
    /// mm).
    /// </summary>
    [CreableType("OrderManagerLanrenex")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class OrderManagerLanrenexOutputProfile : FolderOutputProfile
    {
        public OrderManagerLanrenexOutputProfile(Session session)
            : base(session)
        {
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            var formatsIni = new IniReader(file.FullName);
            foreach (string formatName in formatsIni.GetSectionNames())
            {
                var widthInMm = formatsIni.ReadInteger(formatName, "DimW", 0);
                var heightInMm = formatsIni.ReadInteger(formatName, "DimH", 0);
                if (widthInMm != 0 && heightInMm != 0 && !string.IsNullOrEmpty(formatsIni.ReadString(formatName, "Output_profile", null)))
                {
                    GetOrCreateChannel(formatName, heightInMm, widthInMm);
                }
            }
        }
    }
}
