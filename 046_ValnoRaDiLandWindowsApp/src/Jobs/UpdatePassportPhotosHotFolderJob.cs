/*
 * Keeps a cache folder of passport-photo JPEGs in step with several source folders and runs face
 * detection on each cached photo. A run first deletes cached photos, with every file sharing their
 * base name, when no source file of that name exists or their .ini lacks the hash of the current
 * shared Commands. It then copies in missing source JPEGs and undoes their EXIF rotation. Finally
 * it calls CreateBioResult for each cached photo still without a matching hash. A static lock
 * makes runs of any instance wait for each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System.Windows;
using ValnoRa.Base.Utils;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class UpdatePassportPhotosHotFolderJob : Job
    {
        #region Fields

        private readonly DirectoryInfoEx cacheDirectory;
        private readonly List<DirectoryInfoEx> sourceDirectories;

        /// <summary>
        /// Shared by all instances; its hash is stored in each photo's .ini, so changing the list
        /// makes every cached photo stale on the next run.
        /// </summary>
        public static List<ImageCommand> Commands = new List<ImageCommand>();

        private static object locker = new object();

        #endregion

        #region Constructors

        public UpdatePassportPhotosHotFolderJob(ICollection<string> sourceDirectories, string cacheDirectoryFullPath)
        {
            this.sourceDirectories = sourceDirectories.Select(x => new DirectoryInfoEx(x, true)).ToList();
            cacheDirectory = new DirectoryInfoEx(cacheDirectoryFullPath, true);
        }

        #endregion

        #region Methods

        protected override void OnExecute()
        {
            lock (locker)
                DoExecute();
        }

        private void CreateBioResult(FileInfoEx sourceFile, IniReader ini)
        {
        	Size s = new Size(2000, 2000);
        	var det = new BioDetector();
            BioResult bioResult = null;
            det.CropSize = new System.Windows.Size(35, 45);
            // CropSize.Height is a double, so with 45 both face height limits are 45 / 5 * 4 = 36
            // and the eye band runs from 22.5 to 28.35.
            det.FaceHeightMin = det.CropSize.Height / 5 * 4;
            det.FaceHeightMax = det.FaceHeightMin;
            det.EyesDistanceFromBottonMin = det.CropSize.Height * 50 / 100;
            det.EyesDistanceFromBottonMax = det.CropSize.Height * 63 / 100;
            // adjust size to a common scale
            FileInfoEx resultFile = sourceFile.GetFileWithChangedExtension(".bio");
            // .bio is a full-size working copy; .br is a copy reduced to fit 2000 x 2000, and it
            // is the image the detector reads.
            var cachedReducedFile = sourceFile.GetFileWithChangedExtension(".br");

            File.Copy(sourceFile.FullName, resultFile.FullName, true);

            var file = resultFile;
            using (var image = ImagingUtils.OpenResizedImage(file.FullName, s))
            {
            	// The commands are applied to the reduced copy only; in the rotation branch too,
            	// the working copy is saved before they are applied.
            	if(Commands.Count > 0) image.ApplyCommands(Commands.ToArray());
                image.Save(cachedReducedFile.FullName, ImageFileFormat.Bitmap);
            }
            
            // Background limits come from the photo's .ini and fall back to 80 and 8 when the keys
            // are missing.
            det.LeftRightBackgroundUniformityPercentage = ini.ReadInteger("Params", "LeftRightBackgroundUniformityPercentage", 80);
            det.LeftRightBackgroundUniformityTolerance = ini.ReadInteger("Params", "LeftRightBackgroundUniformityTolerance", 8);
            
            var bioReducedSize = ImagingUtils.GetImageSizeInPixel(cachedReducedFile.FullName);
            
			bioResult = det.Detect(cachedReducedFile.FullName);
            
            // A roll of 3 or more in either direction straightens the working copy, rebuilds the
            // reduced copy and runs detection again.
            if(bioResult != null && Math.Abs(bioResult.Roll) >= 3)
            {
            	using (var image = ImagingUtils.OpenImage(file.FullName))
	            {
            		// Integer division splits the roll: 93.4 rounds to 93, 93 / 90 is 1, so the
            		// clean angle is 90 and the remainder 3.4; a roll of 5 gives 0 and 5, and
            		// -92.6 gives -90 and -2.6.
            		double cleanAngleAsDouble = 90 * (Convert.ToInt32(Math.Round(bioResult.Roll)) / 90);
            		var remainderAngleAsDouble = bioResult.Roll - cleanAngleAsDouble;
	            	if(cleanAngleAsDouble != 0) image.Rotate(-1 * cleanAngleAsDouble);
	            	if(remainderAngleAsDouble != 0) image.FineRotate(-1 * remainderAngleAsDouble);
                    image.Save(file.FullName, ImageFileFormat.Jpeg, 100);
                    if (Commands.Count > 0)
                        image.ApplyCommands(Commands.ToArray());
                    image.Resize(s);
                    image.Save(cachedReducedFile.FullName, ImageFileFormat.Jpeg);
                    bioReducedSize = ImagingUtils.GetImageSizeInPixel(cachedReducedFile.FullName);
            	}
            	bioResult = det.Detect(cachedReducedFile.FullName);
            }
            
            // copy back to source directory
            file.CopyThroughtTo(sourceFile.FullName);
            new FileInfo(sourceFile.FullName).LastWriteTime = DateTime.Now;
            
            if (bioResult != null)
            {
                bioResult.BioReducedSize = bioReducedSize;
                bioResult.Commands = ImageCommandUtils.ConvertCommandsToString(Commands).Hash();
            }
            var tinyFile = sourceFile.GetFileWithChangedExtension(".tiny");
            var thumbFile = sourceFile.GetFileWithChangedExtension(".thumb");
            // Previews are made only when no .thumb exists, from the cached photo after the
            // working copy has overwritten it. The .tiny file fits 1000 x 1000 and is kept if it
            // already exists; the .thumb file fits 300 x 300.
            if (!thumbFile.Exists)
            {
                using (var image = ImagingUtils.OpenResizedImage(sourceFile.FullName, new Size(1000, 1000)))
                {
                    if (!tinyFile.Exists)
                        image.Save(tinyFile.FullName, ImageFileFormat.Jpeg);
                    image.Resize(new Size(300, 300));
                    image.Save(thumbFile.FullName, ImageFileFormat.Jpeg);
                }
            }

            // Without a result, only the commands hash is written, under the key that the skip
            // checks read, so the photo is not processed again until Commands changes.
            if (bioResult != null)
                bioResult.SaveToIni("Data", ini);
            else
                ini.Write("Data", "Commands", ImageCommandUtils.ConvertCommandsToString(Commands).Hash());
        }

        private void DoExecute()
        {
            // This sequence is lazy; the source folders are listed when the copy loop runs, after
            // stale cache entries are gone.
            var sourceFiles = sourceDirectories.SelectMany(x => x.GetFiles("*.jpg"));
            foreach (var cachedFile in cacheDirectory.GetFiles("*.jpg"))
            {
                var sourceFile = sourceDirectories.SelectMany(x => x.GetFiles("*")).FirstOrDefault(x => x.Name == cachedFile.Name);
                if (sourceFile != null && sourceFile.Exists)
                {
                    var ini = cachedFile.GetFileWithChangedExtension(".ini");
                    var reader = new IniReader(ini.FullName);
                    // A cached photo is kept only if a source file of the same name exists and its
                    // .ini holds the current hash; a missing .ini also leads to deletion.
                    if (ini.Exists)
                    {
                        var commands = reader.ReadString("Data", "Commands", string.Empty);
                        if (commands == ImageCommandUtils.ConvertCommandsToString(Commands).Hash())
                            continue;
                    }
                }

                // Deleting every file with the same base name removes the .ini, .bio, .br, .tiny
                // and .thumb files too, so the photo is rebuilt from its source.
                cachedFile.SafeDelete();
                // delete also all the files
                foreach (var file in cacheDirectory.GetFiles(cachedFile.NameWithoutExtension + ".*"))
                    file.SafeDelete();
            }
            
            foreach (var sourceFile in sourceFiles)
            {
                var cachedFile = cacheDirectory.GetChildFile(sourceFile.Name);
                if (!cachedFile.Exists)
                {
                    // Only photos missing from the cache are copied. A photo with an EXIF rotation
                    // is rotated by that angle and saved in bitmap format under the same .jpg
                    // name.
                    sourceFile.CopyTo(cachedFile.FullName, true);
                    int exifRotationAngle = ImagingUtils.GetExifRotationAngle(cachedFile.FullName);
                    if(exifRotationAngle != 0)
                    {
                        using (var image = ImagingUtils.OpenImage(cachedFile.FullName))
                        {
                            image.Rotate(exifRotationAngle);
                        	image.Save(cachedFile.FullName, ImageFileFormat.Bitmap);
                    	}
                    }
                }              
            }
                        
            // process files that are not already processed
            foreach (var sourceFile in cacheDirectory.GetFiles("*.jpg"))
            {
                // Cancellation is checked between photos; a failure on one photo is logged and the
                // loop moves on.
                CheckStatus();
                var ini = sourceFile.GetFileWithChangedExtension(".ini");
                var reader = new IniReader(ini.FullName);
                if (ini.Exists)
                {
                    var commands = reader.ReadString("Data", "Commands", string.Empty);
                    if (commands == ImageCommandUtils.ConvertCommandsToString(Commands).Hash())
                        continue;
                }
                try
                {
                    CreateBioResult(sourceFile, reader);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        #endregion
    }
}
