using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// A file of the repository that an export copies along with the data; with a tiny copy
    /// beside it (same name, extension .tiny), that lighter copy may be sent instead.
    /// </summary>
    public class ExportDataJobFileInfo
    {
        public ExportDataJobFileInfo(string fileName)
            : this(fileName, false)
        {
        }

        public ExportDataJobFileInfo(string fileName, bool useTiny)
        {
            File = new FileInfoEx(fileName);
            if (useTiny)
            {
                var tiny = new FileInfoEx(Path.ChangeExtension(fileName, ".tiny"));
                TinyFile = tiny.Exists ? tiny : null;
            }
        }

        public FileInfoEx File { get; private set; }

        public FileInfoEx TinyFile { get; private set; }
    }
}
