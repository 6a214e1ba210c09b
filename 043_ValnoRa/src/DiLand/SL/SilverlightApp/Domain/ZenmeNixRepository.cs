/*
 * Maps one root directory to the fixed set of subdirectories and files the app uses, building
 * every location once in the constructor. Each location is a child of the root with a hardcoded
 * name, so pointing the app at other data means passing a different root rather than changing
 * single paths. The static Current property lets one instance be shared; nothing here sets it.
 */
using ValnoRa.Base.IO;


namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// Captures the standard locations of the ZenmeNix resources and data.
    /// </summary>
    public class DiLandRepository
    {
        /// <summary>
        /// Unlike DiLandApp.Core, this can be reassigned at any time, and it stays null until a
        /// caller sets it.
        /// </summary>
        public static DiLandRepository Current { get; set; }

        public DiLandRepository(string directoryFullName)
        {
            // Directory must be assigned first, since every other location is resolved from it.
            Directory = new DirectoryInfoEx(directoryFullName, true);
            FramesDirectory = Directory.GetChildDirectory(@"Frames");
            OrdersDirectory = Directory.GetChildDirectory(@"Orders");
            BackgroundsDirectory = Directory.GetChildDirectory(@"Backgrounds");
            ClipartsDirectory = Directory.GetChildDirectory(@"Cliparts");
            ImagesDirectory = Directory.GetChildDirectory(@"Images");
            ResourcesDirectory = Directory.GetChildDirectory(@"Resources");
            FiltersDirectory = Directory.GetChildDirectory(@"Filters");
            TempDirectory = Directory.GetChildDirectory(@"Temp");
            LogsDirectory = Directory.GetChildDirectory(@"Logs");
            EmbeddedFontsDirectory = Directory.GetChildDirectory(@"Fonts");
            HardwareKeysDirectory = Directory.GetChildDirectory(@"HardwareKeys");


            // These files sit directly in the root, not in the subfolders above; e.g. Orders.xml
            // lies beside the Orders folder, not inside it.
            ProductsFile = Directory.GetChildFile(@"Products.xml");
            ConfigurationFile = Directory.GetChildFile(@"Configuration.xml");

            FramesFile = Directory.GetChildFile(@"Frames.xml");
            DefaultThemesFile = Directory.GetChildFile(@"DefaultThemes.xml");
            CustomThemesFile = Directory.GetChildFile(@"CustomThemes.xml");

            OrdersFile = Directory.GetChildFile(@"Orders.xml");
            JobsFile = Directory.GetChildFile(@"Jobs.xml");
            UsedDirsFile = Directory.GetChildFile(@"UsedDirs.xml");
            PendingOrdersFile = Directory.GetChildFile(@"PendingOrders.txt");
            OrderNumberFile = Directory.GetChildFile(@"OrderNumber.txt");
        }

        /// <summary>
        /// Setters are private, so locations are fixed once the constructor finishes; a different
        /// root needs a new instance.
        /// </summary>
        public DirectoryInfoEx BackgroundsDirectory { get; private set; }
        public DirectoryInfoEx ClipartsDirectory { get; private set; }

        public FileInfoEx ConfigurationFile { get; private set; }
        public DirectoryInfoEx Directory { get; private set; }
        public DirectoryInfoEx FiltersDirectory { get; private set; }
        public DirectoryInfoEx FramesDirectory { get; private set; }
        public DirectoryInfoEx HardwareKeysDirectory { get; private set; }
        public DirectoryInfoEx ImagesDirectory { get; private set; }
        public DirectoryInfoEx EmbeddedFontsDirectory { get; private set; }
        public DirectoryInfoEx LogsDirectory { get; private set; }
        public FileInfoEx JobsFile { get; private set; }
        public DirectoryInfoEx OrdersDirectory { get; private set; }
        public FileInfoEx OrdersFile { get; private set; }
        public FileInfoEx OrderNumberFile { get; private set; }
        public FileInfoEx PendingOrdersFile { get; private set; }
        public FileInfoEx ProductsFile { get; private set; }
        public DirectoryInfoEx ResourcesDirectory { get; private set; }
        public DirectoryInfoEx TempDirectory { get; private set; }

        public FileInfoEx DefaultThemesFile { get; private set; }
        public FileInfoEx CustomThemesFile { get; private set; }

        public FileInfoEx FramesFile { get; private set; }
        public FileInfoEx UsedDirsFile { get; private set; }
    }
}
