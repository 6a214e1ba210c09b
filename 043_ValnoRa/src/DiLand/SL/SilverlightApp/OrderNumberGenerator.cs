using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    /// <summary>
    /// Hands out consecutive order numbers, keeping the next one in a text file.
    /// </summary>
    public class OrderNumberGenerator
    {
        private readonly FileInfoEx file;
        private readonly int first;

        public OrderNumberGenerator(int first, FileInfoEx file)
        {
            this.first = first;
            this.file = file;
        }

        public int GetNext()
        {
            lock (this)
            {
                int next;
                if (!file.Exists || !int.TryParse(File.ReadAllText(file.FullName).Trim(), out next))
                {
                    next = first;
                }
                File.WriteAllText(file.FullName, (next + 1).ToString());
                return next;
            }
        }
    }
}
