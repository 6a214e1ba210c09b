/*
 * Supplies a single-file data engine whose connection string XPO's Access provider builds from the
 * file name held by the base class.
 */
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines
{
    public class AccessDataEngine : SingleFileDataEngine
    {
        public AccessDataEngine(string fileName)
            : base(fileName)
        {
        }

        protected override string GetConnectionString()
        {
            return AccessConnectionProvider.GetConnectionString(FileName);
        }
    }
}
