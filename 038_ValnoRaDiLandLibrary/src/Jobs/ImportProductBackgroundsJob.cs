using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Imports the images of a folder (PNG and JPEG) as image backgrounds of the category, after its
    /// last child; each file is copied into the repository's backgrounds.
    /// </summary>
    public class ImportProductBackgroundsJob : UnitOfWorkJob
    {
        private readonly object categoryKey;
        private readonly DirectoryInfoEx sourceDirectory;

        public ImportProductBackgroundsJob(string path, PresentationCategory category)
        {
            this.sourceDirectory = new DirectoryInfoEx(path, false);
            this.categoryKey = category.Oid;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            var category = uow.GetObjectByKey<PresentationCategory>(this.categoryKey);
            int position = category.GetNextChildPosition();
            foreach (var file in this.sourceDirectory.GetFiles("*.*").Where(x => x.Extension.ToLowerInvariant() == ".png" || x.Extension.ToLowerInvariant() == ".jpg"))
            {
                var destination = DiLandRepository.Current.BackgroundsDirectory.GetExistingOrUniqueChildFile(file);
                file.CopyThroughtTo(destination.FullName);
                category.Children.Add(new ProductImageBackground(uow) { BackgroundImage = destination.Name, Position = position++ });
            }
        }
    }
}
