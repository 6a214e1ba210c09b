using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// In the public folder of the repository, where files are kept in versions (name_00000001.ext,
    /// name_00000002.ext ..., see MultiVersionFileDirectory), deletes every version but the last of
    /// each file.
    /// </summary>
    public class PurgeMultiVersionRepositoryDirectoriesJob : Job
    {
        private static readonly Regex VersionedName = new Regex(@"^(?<name>.*)_(?<version>\d{8})(?<extension>\.[^.]*)?$");

        private readonly DiLandRepository repository;

        public PurgeMultiVersionRepositoryDirectoriesJob(DiLandRepository repository)
        {
            this.repository = repository;
        }

        protected override void OnExecute()
        {
            if (!repository.PublicDirectory.Exists)
            {
                return;
            }
            foreach (var directory in Directory.GetDirectories(repository.PublicDirectory.FullName, "*", SearchOption.AllDirectories))
            {
                CheckStatus();
                var versions = from file in Directory.GetFiles(directory)
                               let match = VersionedName.Match(Path.GetFileName(file))
                               where match.Success
                               group file by match.Groups["name"].Value + match.Groups["extension"].Value;
                foreach (var file in versions.SelectMany(x => x.OrderByDescending(f => f).Skip(1)))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException ex)
                    {
                        // A version still open is left for the next run.
                        Logger.Error(ex);
                    }
                }
            }
        }
    }
}
