/*
 * Imports .jpg files from a source directory tree into a new event photo acquisition. OnInitialize
 * collects the files first, filtered by Strategy, which also fixes the progress maximum. AddPhotos
 * copies each file into the acquisition's original images folder under a unique name. It reads
 * EXIF rotation, date and pixel size, hashes the source file, and creates an EventPhoto with a
 * pre-generated number. A file that fails is logged and skipped. Successfully imported sources are
 * remembered so ImportAndDelete can remove them after the base class commits.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using ValnoRa.Base.IO;
	using ValnoRa.DiLand.Library.Domain;
	using DevExpress.Xpo;
	using ValnoRa.Base.Imaging;

	public class ImportEventPhotosJob : CreatePhotoAcquisitionJob
	{
		private readonly string defaultCommands;
		private readonly string sourceDirectory;
		private readonly EventPartecipation partecipation;
		/// <summary>
		/// Filled by OnInitialize; GetProgressMaximum and AddPhotos need it to have run first.
		/// </summary>
		private List<string> filesToImport;
		/// <summary>
		/// Holds only source paths whose photo was added without error.
		/// </summary>
		private readonly List<string> justImportedFiles = new List<string>();

		public ImportEventPhotosJob(UnitOfWork unitOfWork, Event eventToUse, string name, EventPartecipation partecipation, string sourceDirectory, string group, Product productForHorizontalPhotos, ProductFrame frameForHorizontalPhotos, Product productForVerticalPhotos, ProductFrame frameForVerticalPhotos, string defaultCommands, IEnumerable<EventTag> tags)
			: base(unitOfWork, eventToUse, name, group, productForHorizontalPhotos, frameForHorizontalPhotos, productForVerticalPhotos, frameForVerticalPhotos, tags)
		{
			this.sourceDirectory = sourceDirectory;
			this.defaultCommands = defaultCommands;
			this.partecipation = partecipation;
			this.Strategy = ImportEventPhotosStrategy.ImportAllPhotos;
		}

		/// <summary>
		/// Must be set before initialization, because GetAllFilesToImport reads it while collecting
		/// files.
		/// </summary>
		public ImportEventPhotosStrategy Strategy { get; set; }

		protected override void AddPhotos(EventPhotoAcquisition acquisition)
		{
			acquisition.Partecipation = this.partecipation;
			
			// One number is reserved per collected file, e.g. 12 files give a queue of 12, so
			// Dequeue never runs out.
			Queue<int> numbers = DomainHelper.GenerateEventPhotoNumbers(this.UnitOfWork.GetKeyValue(acquisition.Event), acquisition.Group, this.filesToImport.Count);
			foreach (string filePath in this.filesToImport)
			{
				this.CheckStatus(true);
				try
				{
					// A unique name keeps equal file names from different source subfolders from
					// overwriting each other.
					FileInfoEx newFile = acquisition.OriginalImagesDirectory.GetUniqueChildFile(Path.GetFileName(filePath));
					File.Copy(filePath, newFile.FullName, true);
					// Copied files may carry the source's attributes, such as read-only; resetting
					// them leaves the copy as a normal file.
					newFile.Attributes = FileAttributes.Normal;

					int orientation = ImagingUtils.GetExifRotationAngle(newFile.FullName);
					// The source file is hashed; ImportOnlyNewPhotos later compares this value
					// with ExistsByHash.
					string hash = FileUtils.Hash(filePath);
					EventPhoto newPhoto = new EventPhoto(this.UnitOfWork)
					{
						OriginalFileName = Path.GetFileName(filePath),
						FileName = newFile.Name,
						Commands = this.defaultCommands,
						Number = numbers.Dequeue(),
						Partecipation = this.partecipation,
						RotationAngle = orientation,
						FileHash = hash,
					};

					DateTime? dateTaken = ImagingUtils.GetExifDateTaken(newFile.FullName);
					if (dateTaken.HasValue)
					{
						newPhoto.DateTaken = dateTaken.Value;
					}

					Size size = ImagingUtils.GetImageSizeInPixel(newFile.FullName);
					newPhoto.Width = (int)size.Width;
					newPhoto.Height = (int)size.Height;
					newPhoto.HasToApplyExifRotation = false;

					acquisition.Photos.Add(newPhoto);
					this.justImportedFiles.Add(filePath);
				}
				catch (Exception exc)
				{
					this.Logger.Error(exc);
					// Skipping the increment means progress falls short of the maximum by one for
					// each failed file.
					continue;
				}

				this.IncrementProgressValue(1);
			}
		}

		protected override int GetProgressMaximum()
		{
			return this.filesToImport.Count;
		}

		protected override void OnAfterAcquisition()
		{
			base.OnAfterAcquisition();
			// Only files that were imported successfully are deleted.
			if (this.Strategy == ImportEventPhotosStrategy.ImportAndDelete)
			{
				// Each deletion failure is logged and the rest are still attempted.
				foreach (string file in this.justImportedFiles)
				{
					try
					{
						FileUtils.SafeDeleteFile(file);
					}
					catch (System.Exception exc)
					{
						this.Logger.Error(exc);
					}
				}
			}
		}

		protected override void OnInitialize()
		{
			this.filesToImport = new List<string>();
			this.GetAllFilesToImport(this.sourceDirectory, this.filesToImport);
		}

		private void GetAllFilesToImport(string dir, List<string> files)
		{
			try
			{
				if (Directory.Exists(dir))
				{
					// Only the current folder is listed here; subfolders are handled by the
					// recursion below, after this folder's files.
					List<string> jpgFiles = Directory.GetFiles(dir, "*.jpg").ToList();
					if (this.Strategy == ImportEventPhotosStrategy.ImportOnlyNewPhotos)
					{
						// Keeps only files that are not locked and whose content hash is not
						// already stored; any error excludes the file.
						jpgFiles = jpgFiles.Where(x =>
													{
														try
														{
															if (!FileUtils.IsFileLocked(x))
															{
																string fileName = Path.GetFileName(x);
																string fileHash = FileUtils.Hash(x);
																if (!EventPhoto.ExistsByHash(fileHash))
																{
																	return true;
																}
															}

															return false;
														}
														catch (System.Exception exc)
														{
															this.Logger.Error(exc);
															return false;
														}
													}).ToList();
					}

					files.AddRange(jpgFiles);
					foreach (string directory in Directory.GetDirectories(dir))
					{
						// Each recursive call catches its own errors, so a failing subfolder is
						// logged and its siblings are still scanned.
						this.GetAllFilesToImport(directory, files);
					}
				}
			}
			catch (System.Exception exc)
			{
				// A missing source directory yields an empty list rather than an error.
				this.Logger.Error(exc);
			}
		}
	}
}
