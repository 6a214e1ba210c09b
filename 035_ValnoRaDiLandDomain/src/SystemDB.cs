/*
 * Keeps the stored database in step with the code. UpdateSchema first lets the ORM create or alter
 * tables, then compares the stored schema version with the SchemaVersion constant. When the stored
 * version is lower, it runs the data upgrades and records the new version. TryRestoreDB replaces
 * the database file with another one while disconnected, and copies the previous file back if the
 * swap or the reconnect fails.
 */
using System.IO;
using System.Reflection;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
    public sealed class SystemDB
    {
        /// <summary>
        /// Raise this number whenever UpdateSchemaByVersion gains a new step; only stored versions
        /// below it trigger an upgrade.
        /// </summary>
        public const int SchemaVersion = 15;

        private static void CreateBurnProducts()
        {
            Product.CreateBurnProduct("BURN", "STR_Burn", 10009);
            Product.CreateBurnProduct("BURN_IMAGES", "STR_BurnWithSelection", 10019);
            Product.CreateBurnProduct("VIDEO", "STR_Video", 10029);
        }

        /// <summary>
        /// Runs on every upgrade, whatever the stored version. It resets the lab numbers of the
        /// three burn products, saves every product, creates the burn products, and copies each
        /// output profile's name from its descriptor.
        /// </summary>
        private static void ApplyStandardChanges()
        {
            foreach (Product product in new XPCollection(typeof(Product)))
            {
                switch (product.Code)
                {
                    case "BURN":
                        product.FotoLabNo = 10009;
                        break;
                    case "BURN_IMAGES":
                        product.FotoLabNo = 10019;
                        break;
                    case "VIDEO":
                        product.FotoLabNo = 10029;
                        break;
                }
                product.Save();
            }

            CreateBurnProducts();

            foreach (OutputProfileType outputProfileType in new XPCollection(typeof(OutputProfileType)))
            {
                outputProfileType.Name = outputProfileType.OutputProfileDescriptor.Name;
                outputProfileType.Save();
            }
        }

        private static void UpdateSchemaByVersion(int currentSchemaVersion)
        {
            ApplyStandardChanges();

            // Example: a stored version of 12 runs both the standard changes and this step, while
            // 14 runs only the standard changes.
            if (currentSchemaVersion <= 12)
            {
                foreach (Product product in Product.GetAvailableCompositionProducts())
                {
                    TemplateManager templateManager = product.GetTemplateManager();
                    if (templateManager != null && templateManager.IsLengthVariable())
                    {
                        product.CompositionAcceptOnlyEvenPages = true;
                        product.Save();
                    }
                }
            }
        }

        #region --- Public ---

        public static void UpdateSchema()
        {
            DevExpress.Xpo.Session session = DevExpress.Xpo.Session.DefaultSession;

            // The tables must match the classes before Settings.Current is read, because the
            // version itself is stored through that object.
            session.UpdateSchema(Assembly.GetAssembly(typeof(Settings)));

            int currentSchemaVersion = Settings.Current.SchemaVersion;
            if (SchemaVersion > currentSchemaVersion)
            {
                // On failure the error is passed on and the version is not raised, so the upgrade
                // is attempted again on the next start.
                UpdateSchemaByVersion(currentSchemaVersion);
                Settings.Current.SchemaVersion = SchemaVersion;
                Settings.Current.Save();
            }
        }
        #endregion // Public

        public static bool TryRestoreDB(string dbPath, string dbToRestorePath)
        {
            if (DevExpress.Xpo.Session.DefaultSession.IsConnected)
            {
                DevExpress.Xpo.Session.DefaultSession.Disconnect();
            }
            // The current file is copied here first, so it can be put back if the restore fails.
            string tempDBTest = Path.GetTempFileName();
            try
            {
                File.Copy(dbPath, tempDBTest, true);

                File.Copy(dbToRestorePath, dbPath, true);

                DevExpress.Xpo.Session.DefaultSession.Connect();
            }
            catch
            {
                File.Copy(tempDBTest, dbPath, true);
                return false;
            }
            finally
            {
                // The temporary copy is removed in every case, whether the restore succeeded or
                // failed.
                CommonHelper.ForceDeleteFile(tempDBTest);
            }

            return true;
        }
    }
}
