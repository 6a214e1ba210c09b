using System.Collections.Generic;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// The files an export collected beside its data.
    /// </summary>
    public class ExportDataJobResult : JobResult
    {
        public ExportDataJobResult()
        {
            Files = new List<ExportDataJobFileInfo>();
        }

        public List<ExportDataJobFileInfo> Files { get; private set; }
    }
}
