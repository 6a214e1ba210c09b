/*
 * Finds the photo files and subfolders of a FileSystemSource and prepares them on three background
 * threads. A searcher thread builds Photo entries for files and folders, a thumb thread makes fast
 * thumbnails and a loader thread loads each photo. The threads share the photo lists and two
 * queues, guarded by lock(this), and report through ManualResetEvents that EndLoad,
 * WaitUntilCanProcess and the status properties read. BeginSession must run before BeginLoad,
 * since the search and Clear fill and empty the paginated lists it creates. The file also holds a
 * comparer that orders photos by their position in a list, and a worker that rewrites rotated or
 * changed selected images.
 */
using System;
using System.Collections;
using Drawing = System.Drawing;
using System.Threading;
using System.IO;
using System.Windows.Forms;

using ValnoRa.Common.Threading;
using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	public sealed class PhotoManager
	{
		/// <summary>
		/// Every entry found by the search, including folder and back-folder entries; Prepare swaps
		/// in each photo's OriginalPhoto.
		/// </summary>
		private ArrayList allPhotos;

		/// <summary>
		/// What the user can pick from; HideDirectories takes folder entries out of it after each
		/// search.
		/// </summary>
		private PaginatedPhotoList photosToSelect;
		private PaginatedPhotoList photosToChange;
    /// <summary>
    /// Nothing in this class adds to this list; UsePhotosToManageAsDestination exposes it through
    /// CurrentPhotosToChange.
    /// </summary>
    private PaginatedPhotoList photosToManage;
		/// <summary>
		/// The list being viewed; at the end of a search a copy of it becomes the load queue, so
		/// its order is the load order.
		/// </summary>
		private PaginatedPhotoList currentPhotos;
		/// <summary>
		/// Stays null until one of the two AsDestination methods is called.
		/// </summary>
		private PaginatedPhotoList currentPhotosToChange;

		/// <summary>
		/// Work queues taken from index 0 by the worker threads; PromotePhoto, OptimizeForPage and
		/// the sorts reorder them under lock(this).
		/// </summary>
		private ArrayList photosToLoad;
		private ArrayList photosToThumb;

		private Thread photoSearcher;
		private Thread photoThumbGenerator;
		private Thread photoLoader;

		private ManualResetEvent searchCompletedEvent;
		private ManualResetEvent thumbCompletedEvent;
		private ManualResetEvent loadCompletedEvent;
		/// <summary>
		/// Set by EndLoad or by a failed load; both worker loops test it before each item.
		/// </summary>
		private ManualResetEvent forceTerminateEvent;
		/// <summary>
		/// Set by the loader once no queued photo is still wanted for the order, and always when
		/// the loader ends.
		/// </summary>
		private ManualResetEvent canProcessOrderEvent;

		/// <summary>
		/// When true, the workers start only after the search and ManageFiles leaves the load queue
		/// empty, as CompleteSearchPhotos builds it.
		/// </summary>
		private bool completeSearchBeforeLoad;
		private bool verticalMode;
		private bool autoSelect;

		private string folder;
		private Drawing.Size tinyImageSize;
		private Drawing.Size thumbImageSize;
		private long minimumFileSizeInKb = 0L;

		private string errorThumbImagePath = string.Empty;
		private string folderThumbImagePath = string.Empty;
    private string folderWithoutImagesThumbImagePath = string.Empty;
    private string backFolderThumbImagePath = string.Empty;

		private FileSystemSource source;
		private bool error = false;

		/// <summary>
		/// Turned on by WaitUntilCanProcess; until then the loader skips its can-process check.
		/// </summary>
		private bool canProcessOrderEventEnabled = false;
		private bool copyOnly = false;
		/// <summary>
		/// Photos selected in earlier sessions, collected without duplicates; the loader and
		/// SetCopyOnly still treat them as wanted.
		/// </summary>
		private ArrayList prevSessionPhotos = new ArrayList();

		/// <summary>
		/// Maps a folder's full path to its list of entries: a back entry first for any folder
		/// below the source root, then its subfolders and photos.
		/// </summary>
		private Hashtable photosByFolder = new Hashtable();
		/// <summary>
		/// Folder entries taken out of photosToSelect by HideDirectories, kept so
		/// DisplayDirectories can put them back.
		/// </summary>
		private ArrayList directories = new ArrayList();
		/// <summary>
		/// Folder paths that already have a back entry, so each folder gets one.
		/// </summary>
		private ArrayList backDirectoryCache = new ArrayList();

		private string currentFolder = string.Empty;
    private string backFolderCaption = string.Empty;

    private bool addDemoText = false;
    private bool useCache = false;

    /// <summary>
    /// Photos the loader has finished, plus those marked by SetPhotoAsLoaded; IsWaitingForPhotos
    /// reads it.
    /// </summary>
    private ArrayList loadedPhotos = new ArrayList();
    
    #region Events

    public event PhotoEventHandler PhotoThumbGenerated;
		public event PhotoEventHandler PhotoLoaded;
		public event EventHandler OrderLoaded;

		/// <summary>
		/// Raised on the thumb thread after each successful fast thumbnail.
		/// </summary>
		private void OnPhotoThumbGenerated(Photo photo)
		{
			if (PhotoThumbGenerated != null)
				DelegateHelper.ProcessDelegate(PhotoThumbGenerated, this, new PhotoEventArgs(photo));
		}

		private void OnPhotoLoaded(Photo photo)
		{
			if (PhotoLoaded != null)
				DelegateHelper.ProcessDelegate(PhotoLoaded, this, new PhotoEventArgs(photo));
		}

		private void OnOrderLoaded()
		{
			if (OrderLoaded != null)
				DelegateHelper.ProcessDelegate(OrderLoaded, this, new EventArgs());
		}

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// All events start unsignalled; the paginated lists stay null until a BeginSession call.
		/// </summary>
		public PhotoManager(string folder)
		{
			allPhotos = new ArrayList();
			searchCompletedEvent = new ManualResetEvent(false);
			thumbCompletedEvent = new ManualResetEvent(false);
			loadCompletedEvent = new ManualResetEvent(false);
			forceTerminateEvent = new ManualResetEvent(false);
			canProcessOrderEvent = new ManualResetEvent(false);

			this.folder = folder;

			photosToLoad = new ArrayList();
			photosToThumb = new ArrayList();

			completeSearchBeforeLoad = false;
			verticalMode = false;
		}

		#endregion

		#region Public Methods
		public void BeginSession()
		{
			// Uses int.MaxValue and 1 as page height and width.
			BeginSession(int.MaxValue, 1);
		}

    /// <summary>
    /// Swaps each photo that has an OriginalPhoto for that original at the same index, keeping the
    /// order; the original's own OriginalPhoto is not followed.
    /// </summary>
    public void Prepare()
    {
      for(int i=0; i<allPhotos.Count; i++)
      {
        Photo p = (Photo)allPhotos[i];

        if(p.OriginalPhoto!=null)
        {
          allPhotos.RemoveAt(i);
          allPhotos.Insert(i, p.OriginalPhoto);
        }
      }
    }

		/// <summary>
		/// Carries the outgoing session's selection into prevSessionPhotos, skipping photos already
		/// there.
		/// </summary>
		private void SavePhotosToLoad()
		{
			if (this.photosToChange != null)
			{
				foreach (Photo p in this.photosToChange)
				{
					if (!prevSessionPhotos.Contains(p))
						prevSessionPhotos.Add(p);
				}
			}
		}

		private void ApplyPhotosInOrder()
		{
			if (this.photosToChange != null)
			{
				foreach (Photo p in this.photosToChange)
				{
					p.InOrder = true;
				}
			}
		}

		/// <summary>
		/// Auto-select session: every non-folder photo already found goes into both lists and the
		/// change list becomes the view. InitializeBeginSession must run before the lists are
		/// replaced, as it works on the previous session's photosToChange.
		/// </summary>
		public void BeginSession(int pageHeight, int pageWidth)
		{
			InitializeBeginSession();

			photosToSelect = new PaginatedPhotoList(pageHeight, pageWidth);
			photosToChange = new PaginatedPhotoList(pageHeight, pageWidth);
      photosToManage = new PaginatedPhotoList(pageHeight, pageWidth);

      Prepare();
      
			this.autoSelect = true;
			UsePhotosToChange(true);

      if (allPhotos.Count > 0)
      {
        foreach (Photo p in allPhotos)
        {
          if (!p.IsDirectory)
          {
            photosToSelect.Add(p);
            photosToChange.Add(p);
          }
        }
      }
		}

		/// <summary>
		/// Manual-selection session: the change list gets its own page size and starts empty; only
		/// photosToSelect is filled, and it becomes the view because currentFolder was just
		/// cleared.
		/// </summary>
		public void BeginSession(int pageHeight, int pageWidth, int selectionPageHeight, int selectionPageWidth)
		{
			InitializeBeginSession();

			photosToSelect = new PaginatedPhotoList(pageHeight, pageWidth);
			photosToChange = new PaginatedPhotoList(selectionPageHeight, selectionPageWidth);
      photosToManage = new PaginatedPhotoList(pageHeight, pageWidth);
      
      Prepare();
      
			this.autoSelect = false;
			UsePhotosToSelect();

      if (allPhotos.Count > 0)
      {
        foreach (Photo p in allPhotos)
        {
          if (!p.IsDirectory)
          {
            photosToSelect.Add(p);
          }
        }
      }
		}

		public void BeginLoad(FileSystemSource source)
		{
			// Workers of an earlier run are stopped before Clear empties the lists they read.
			EndLoad();
			Clear();
			
			// The events stay set once set, so each must be reset or the new run would look
			// finished at once.
			searchCompletedEvent.Reset();
			thumbCompletedEvent.Reset();
			loadCompletedEvent.Reset();
			forceTerminateEvent.Reset();
			canProcessOrderEvent.Reset();

			this.source = source;

			StartPhotoSearcher();

			// Otherwise CompleteSearchPhotos starts the workers on the searcher thread.
			if (!completeSearchBeforeLoad)
			{
				StartPhotoThumbGenerator();
				StartPhotoLoader();
			}
		}

		/// <summary>
		/// Returns at once if no loader was ever started.
		/// </summary>
		public void EndLoad()
		{
			if (photoLoader == null)
				return;

			forceTerminateEvent.Set();
			bool signalled;

			// Each pass runs the message loop, then waits up to 500 ms on each event; & evaluates
			// all three, and the loop ends only when one pass sees all three set. SearchPhotos
			// does not test forceTerminateEvent, so this lasts until the search ends by itself.
			do
			{
				Application.DoEvents();

				signalled = searchCompletedEvent.WaitOne(500, false);
				signalled &= thumbCompletedEvent.WaitOne(500, false);
				signalled &= loadCompletedEvent.WaitOne(500, false);
			} while (!signalled);
		}

		/// <summary>
		/// Moves a queued photo to the front of the load queue; a photo not in the queue, such as
		/// one already loaded, is left alone.
		/// </summary>
		public void PromotePhoto(Photo photo)
		{
			lock(this)
			{
				if (photosToLoad.Contains(photo))
				{
					photosToLoad.Remove(photo);
					photosToLoad.Insert(0, photo);
				}
			}
		}

		public void OptimizeForPage(int pageNumber)
		{
			lock(this)
			{
        // Resetting first means photos that currentPhotos does not renumber reach the comparers
        // with int.MaxValue, not numbers from an earlier view.
        foreach(Photo p in allPhotos)
        {
          p.Number = int.MaxValue;
          p.PageNumber = int.MaxValue;
        }

        currentPhotos.UpdatePhotoInformation();

        photosToLoad.Sort(new PageOptimizerPhotoComparer(pageNumber, true));
				photosToThumb.Sort(new PageOptimizerPhotoComparer(pageNumber, false));
			}
		}

		/// <summary>
		/// Leaves photosToManage, photosByFolder, loadedPhotos and prevSessionPhotos as they are.
		/// </summary>
		public void Clear()
		{
			allPhotos.Clear();
			photosToSelect.Clear();
			photosToChange.Clear();
			photosToThumb.Clear();
			photosToLoad.Clear();
		}

		public void ResetCopies()
		{
			foreach (Photo p in allPhotos)
			{
				// Photos with an error get 0 copies, all others 1.
				p.Copies = p.HasError ? 0 : 1;
			}
		}

    /// <summary>
    /// Never reset in this class, so UsePhotosToChange(false) sorts only on its first call over the
    /// manager's life.
    /// </summary>
    bool photosToChangeSorted = false;

    public void UsePhotosToSelect()
		{
			lock(this)
			{
				// CurrentFolder must be a key of photosByFolder, or the cast yields null and Sort
				// throws; CanEnterDirectory checks for a non-empty list.
				if (currentFolder != string.Empty)
				{
					currentPhotos = photosByFolder[currentFolder] as PaginatedPhotoList;
				}
				else
				{
					currentPhotos = photosToSelect;
				}

				currentPhotos.Sort(new OriginalPathPhotoComparer());
			}
		}
        
    /// <summary>
    /// True always sorts by original path; false sorts only on the first such call.
    /// </summary>
    public void UsePhotosToChange(bool sortByOriginalPath)
		{
			lock(this)
			{
				currentPhotos = photosToChange;

        bool sort = false;
        if(sortByOriginalPath)
        {
          sort = true;
        }
        else
        {
          if(!photosToChangeSorted)
          {
            sort = true;
            photosToChangeSorted = true;
          }
        }
				
        if(sort)
          currentPhotos.Sort(new OriginalPathPhotoComparer());
			}
		}

    public void SortPhotosToLoadByPosition()
    {
			lock(this)
			{
        // Puts photos in their photosToChange order first and the rest after them.
        photosToLoad.Sort(new PositionPhotoComparer(photosToChange));
			}
    }

		public void UsePhotosToChangeAsDestination()
		{
			lock(this)
			{
				 currentPhotosToChange = photosToChange;
			}
		}

		public void UsePhotosToManageAsDestination()
		{
			lock(this)
			{
				 currentPhotosToChange = photosToManage;
			}
		}

		/// <summary>
		/// Adds up Copies over the change list without taking the lock; copies of 1, 2 and 0 give
		/// 3.
		/// </summary>
		public int CalcTotalPrints()
		{
			int result = 0;

			foreach (Photo p in PhotosToChange)
			{
				result += p.Copies;
			}

			return result;
		}

		public void ChangeAllQuantities(int incValue)
		{
			lock(this)
			{
				foreach (Photo p in PhotosToChange)
				{
					if (!p.HasError)
					{
						// Negative steps stop at zero: 1 copy plus -3 gives -2, stored as 0.
						// Photos with an error keep their count.
						p.Copies += incValue;

						if (p.Copies < 0)
							p.Copies = 0;
					}
				}
			}
		}

		/// <summary>
		/// The thumb thread sees copyOnly and stops. The load queue is reordered by position in
		/// this session's selection followed by earlier sessions' photos: with change list [A, B]
		/// and previous [C], A, B and C load first. A photo in both lists takes its first position.
		/// </summary>
		public void SetCopyOnly()
		{
			copyOnly = true;

			lock(this)
			{
				ArrayList photos = new ArrayList();
				photos.AddRange(photosToChange);
				photos.AddRange(prevSessionPhotos);

				photosToLoad.Sort(new PositionPhotoComparer(photos));
			}
		}

		/// <summary>
		/// Turns on the loader's check, then runs the message loop every 200 ms until the loader
		/// sets the event, either when no wanted photo is left in its queue or when it ends.
		/// </summary>
		public void WaitUntilCanProcess()
		{
			canProcessOrderEventEnabled = true;

			while(!canProcessOrderEvent.WaitOne(200, false))
			{
				Application.DoEvents();
			}
		}

		/// <summary>
		/// True if any listed photo is not in loadedPhotos; an empty list gives false.
		/// </summary>
		public bool IsWaitingForPhotos(IList photos)
		{
			lock(this)
			{
				foreach (Photo p in photos)
				{
					if (!loadedPhotos.Contains(p))
						return true;
				}

				return false;
			}
		}

		public void SetPhotoAsLoaded(Photo photo)
		{
			lock(this)
			{
				if (!this.loadedPhotos.Contains(photo))
					this.loadedPhotos.Add(photo);
			}
		}

		public void DisplayDirectories()
		{
			foreach(Photo p in directories)
			{
				if (!photosToSelect.Contains(p))
					photosToSelect.Add(p);
			}
		}
		
		/// <summary>
		/// Collects first and removes afterwards, since removing from photosToSelect inside its own
		/// foreach would break the enumeration.
		/// </summary>
		public void HideDirectories()
		{
			foreach(Photo p in photosToSelect)
			{
				if (p.IsDirectory)
				{
					if (!directories.Contains(p))
						directories.Add(p);
				}
			}

			foreach(Photo p in directories)
			{
				photosToSelect.Remove(p);
			}
		}

    private void CreateCacheDirectory(string directory)
    {
      // Each folder gets _Cache\Tinies and _Cache\Thumbs below it.
      string cacheDirectory = CommonHelper.CombinePaths(directory, "_Cache", "Tinies");
      string thumbDirectory = CommonHelper.CombinePaths(directory, "_Cache", "Thumbs");

      CommonHelper.CreateDirectoryIfNeed(cacheDirectory);
      CommonHelper.CreateDirectoryIfNeed(thumbDirectory);
    }

    private void CreateCacheDirectories(string basePath, ArrayList directories)
    {
      CreateCacheDirectory(basePath);

      foreach(string directory in directories)
      {
        CreateCacheDirectory(directory);
      }
    }

    /// <summary>
    /// Adds to the counters without resetting them, so callers start them at zero. Back entries and
    /// self-references are skipped to avoid walking upward or looping. A folder with two photos,
    /// one selected, and a subfolder with three unselected adds 5 and 1.
    /// </summary>
    public void CountPhotosInDirectory(string path, ref int noOfPhotos, ref int noOfSelPhotos)
    {
      PaginatedPhotoList photos = photosByFolder[path] as PaginatedPhotoList;

      if(photos!=null && photos.Count>0)
      {
        foreach(Photo p in photos)
        {
          if(p.IsDirectory)
          {
            if(!p.IsBackDirectory && p.OriginalImagePath!=path)
            {
              CountPhotosInDirectory(p.OriginalImagePath, ref noOfPhotos, ref noOfSelPhotos);
            }
          }
          else
          {
            noOfPhotos++;
            if(this.PhotosToChange.Contains(p))
              noOfSelPhotos++;
          }
        }
      }
    }

    /// <summary>
    /// Depth-first; returns true at the first photo found in the folder or any subfolder, false for
    /// an unknown or empty folder.
    /// </summary>
    private bool DirectoryContainsPhotos(string path)
    {
      PaginatedPhotoList photos = photosByFolder[path] as PaginatedPhotoList;

      if(photos!=null && photos.Count>0)
      {
        foreach(Photo p in photos)
        {
          if(p.IsDirectory)
          {
            if(!p.IsBackDirectory && p.OriginalImagePath!=path && DirectoryContainsPhotos(p.OriginalImagePath))
                return true;
          }
          else
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Gives folders whose whole tree holds no photo the "without images" thumbnail; needs
    /// ManageFiles to have run so photosByFolder holds the files. A failed copy is ignored and
    /// keeps the folder thumbnail.
    /// </summary>
    private void ManageDirectoriesAccessibility()
    {
      foreach(Object obj in this.allPhotos)
      {
        Photo p = obj as Photo;

        if(p.IsNormalDirectory)
        {
          if(!this.DirectoryContainsPhotos(p.OriginalImagePath))
          {
            try  
            {
              File.Copy(this.folderWithoutImagesThumbImagePath, p.ThumbImagePath, true);
            }
            catch
            {
            }
          }
        }
      }
    }

		/// <summary>
		/// Runs on the searcher thread. Folders are handled before files, so folder entries come
		/// first in allPhotos and photosToSelect. The local directories list holds paths and hides
		/// the field of the same name.
		/// </summary>
		private void SearchPhotos()
		{
			try
			{
				InitializeSearchPhotos();

				ArrayList files = new ArrayList();
				ArrayList directories = new ArrayList();

				source.GetFileSystemEntries(files, directories);

				ManageDirectories(directories);
				ManageFiles(files);
        ManageDirectoriesAccessibility();

        if(this.useCache)
        {
          CreateCacheDirectories(source.Path, directories);
        }
        
        HideDirectories();
			}
			catch
			{
				error = true;
			}
			finally
			{
				searchCompletedEvent.Set();
				CompleteSearchPhotos();
			}
		}

		/// <summary>
		/// Runs on the thumb thread. It drains the queue, then exits if the search has finished,
		/// else polls the queue again, since the search may still add photos.
		/// </summary>
		private void GeneratePhotoThumbs()
		{
			try
			{
				while(true)
				{
					Photo p = null;

					do
					{
						if (ForceTerminateMarked)
						{
							return;
						}

            if (copyOnly)
            {
              return;
            }
                        
						p = DequeuePhotoToThumb();

						if (p != null)
						{
							if (!p.IsDirectory)
							{
								bool success = p.GenerateFastThumb();

								if (success)
									OnPhotoThumbGenerated(p);
							}
						}
					} while(p != null);

					if (SearchCompleted)
						break;
				}
			}
			finally
			{
				thumbCompletedEvent.Set();
			}
		}

		private bool ForceTerminateMarked
		{
			// A zero timeout tests the event without blocking.
			get { return forceTerminateEvent.WaitOne(0, false); }
		}

		private void LoadPhotos()
		{
			try
			{
				// A failed search ends the loader before any load; the finally block then raises
				// LoadPhotoException.
				if (error)
					return;
                                
				while(true)
				{
					Photo p = null;

					do
					{
						if (ForceTerminateMarked)
						{
							return;
						}

            p = DequeuePhotoToLoad();
            
						if (p != null)
						{
							if (!p.IsDirectory)
							{
								bool success = p.Load(copyOnly, addDemoText, useCache);

								// One failed load stops both workers through forceTerminateEvent
								// and marks the whole run as failed.
								if (!success)
								{
									forceTerminateEvent.Set();
									error = true;
									return;
								}

                                                                lock (this)
                                                                {
                                                                    this.loadedPhotos.Add(p);
                                                                }

								if (!copyOnly)
								{
									if (p.HasError)
									{
										// Overwrites the photo's thumbnail with the error image
										// when that file exists.
										if (File.Exists(errorThumbImagePath))
											File.Copy(errorThumbImagePath, p.ThumbImagePath, true);
									}

									if (success)
										OnPhotoLoaded(p);
								}

								// After each load the remaining queue is scanned: while any queued
								// photo is still in the current or an earlier selection the event
								// is reset, and once none is, it is set. In copy-only mode the
								// loader stops there, leaving the rest unloaded.
								if (canProcessOrderEventEnabled)
								{
									bool allLoaded = true;

									lock(this)
									foreach(Photo img in photosToLoad)
									{
										if (photosToChange.Contains(img))
											allLoaded = false;
										else if (prevSessionPhotos.Contains(img))
											allLoaded = false;
                                        
										if (!allLoaded)
											break;
									}

									if (allLoaded)
									{
										canProcessOrderEvent.Set();

										if (copyOnly)
											return;
									}
									else
									{
										canProcessOrderEvent.Reset();
									}
								}
							}
						}
					} while(p != null);

					if (SearchCompleted)
						break;
				}
			}
			finally
			{
				// Set even after a failure so WaitUntilCanProcess cannot hang; OrderLoaded is
				// raised whether the run succeeded or not.
				canProcessOrderEvent.Set();
				loadCompletedEvent.Set();

				OnOrderLoaded();

				// error covers search failures as well as load failures.
				if (error)
					throw new LoadPhotoException();
			}
		}

		private Thread CreateBackgroundThread(ThreadStart start, string name)
		{
			Thread thread = new Thread(start);

			// Background threads do not keep the process alive when the program exits.
			thread.IsBackground = true;
			thread.Name = name;

			return thread;
		}

		private void StartPhotoSearcher()
		{
			photoSearcher = CreateBackgroundThread(new ThreadStart(SearchPhotos), "Photo Searcher");
			photoSearcher.Start();
		}

		private void StartPhotoThumbGenerator()
		{
			photoThumbGenerator = CreateBackgroundThread(new ThreadStart(GeneratePhotoThumbs), "Photo Thumb Generator");
			photoThumbGenerator.Start();
		}

		private void StartPhotoLoader()
		{
			// A failed search or load ends LoadPhotos with LoadPhotoException. It ends only this
			// thread, not the program: the failure stays in Error.
			photoLoader = CreateBackgroundThread(delegate { try { LoadPhotos(); } catch (LoadPhotoException) { } }, "Photo Loader");
			photoLoader.Start();
		}

		/// <summary>
		/// Runs on the searcher thread after searchCompletedEvent is set, so it must not wait on
		/// the workers.
		/// </summary>
		private void CompleteSearchPhotos()
		{
			if (verticalMode)
			{
				// In vertical mode the view is renumbered and sorted for its page height and width
				// before it becomes the load order.
				currentPhotos.UpdatePhotoInformation();
				currentPhotos.Sort(new VerticalModePhotoComparer(currentPhotos.PageHeight, currentPhotos.PageWidth));
			}


			// Only photos in the current view are queued for loading; LoadPhotos skips folder
			// entries among them.
			photosToLoad = new ArrayList(currentPhotos);
			// Otherwise BeginLoad has started them, and they take the new queue.
			if (completeSearchBeforeLoad)
			{
				StartPhotoThumbGenerator();
				StartPhotoLoader();
			}
		}

    /// <summary>
    /// Valid photos found by the last search; ManageFiles resets it.
    /// </summary>
    int noOfPhotos = 0;

		private void ManageFiles(ArrayList files)
		{
      noOfPhotos = 0;

      foreach(string p in files) 
			{
				// Files failing IsValidPhoto for the minimum size in KB are left out entirely.
				if (PhotoHelper.IsValidPhoto(p, minimumFileSizeInKb))
				{
					Photo photo = new Photo(PhotoType.File, folder, p, tinyImageSize, thumbImageSize);
					
					// The folder map is filled outside the lock; the shared lists below are filled
					// under it, as the workers read them meanwhile.
					AddPhotoToDirectory(new FileInfo(p).Directory.FullName, photo);
					
          noOfPhotos++;

					lock(this)
					{
						allPhotos.Add(photo);
						photosToSelect.Add(photo);

						if (autoSelect)
							photosToChange.Add(photo);

						photosToThumb.Add(photo);

						// When the workers start after the search, CompleteSearchPhotos builds
						// this queue instead.
						if (!completeSearchBeforeLoad)
							photosToLoad.Add(photo);
					}
				}
			}
		}

		private void ManageDirectories(ArrayList directories)
		{
			foreach(string s in directories)
			{
				Photo photo = new Photo(PhotoType.Directory, folder, s, tinyImageSize, thumbImageSize);
				// A failed copy throws and ends the search through SearchPhotos' catch.
				File.Copy(folderThumbImagePath, photo.ThumbImagePath, true);

				// A folder entry is listed under its parent folder, so it appears when the parent
				// is viewed.
				string dir = new DirectoryInfo(s).Parent.FullName;
				AddPhotoToDirectory(dir, photo);

				lock(this)
				{
					allPhotos.Add(photo);
					photosToSelect.Add(photo);
				}
			}
		}

		/// <summary>
		/// Takes from the front under the lock; null means empty, which the worker loops use as
		/// their signal to test SearchCompleted.
		/// </summary>
		private Photo DequeuePhotoFromList(ArrayList photos)
		{
			Photo result = null;

			lock(this)
			{
				if (photos.Count != 0)
				{
					result = (Photo)photos[0];
					photos.RemoveAt(0);
				}
			}

			return result;
		}

		private Photo DequeuePhotoToThumb()
		{
			return DequeuePhotoFromList(photosToThumb);
		}

		private Photo DequeuePhotoToLoad()
		{
			return DequeuePhotoFromList(photosToLoad);
		}

		/// <summary>
		/// On the first session photosToChange is null, so the two calls do nothing.
		/// </summary>
		private void InitializeBeginSession()
		{
			currentFolder = string.Empty;
			copyOnly = false;

			ApplyPhotosInOrder();
			SavePhotosToLoad();
		}

		private void InitializeSearchPhotos()
		{
			directories.Clear();
			photosByFolder.Clear();
			backDirectoryCache.Clear();
		}

		private void AddPhotoToDirectory(string dirPath, Photo p)
		{
			// A folder's list is made on first use with photosToSelect's page size, so
			// BeginSession must come first.
			PaginatedPhotoList photos = photosByFolder[dirPath] as PaginatedPhotoList;

			if (photos == null)
			{
				photos = new PaginatedPhotoList(photosToSelect.PageHeight, photosToSelect.PageWidth);
				photosByFolder.Add(dirPath, photos);
			}
            
			// For any folder other than the source root, compared without case, the first entry
			// added is a back entry pointing to its parent. With root P, a file in P\A gives the
			// list for P\A a back entry for P, then the file.
			if (string.Compare(source.Path, dirPath, true) != 0)
			{
				if (!backDirectoryCache.Contains(dirPath))
				{
					string backDirPath = new DirectoryInfo(dirPath).Parent.FullName;
					backDirectoryCache.Add(dirPath);

					Photo backPhoto = new Photo(PhotoType.Directory, folder, backDirPath, tinyImageSize, thumbImageSize);
					File.Copy(backFolderThumbImagePath, backPhoto.ThumbImagePath, true);
					backPhoto.Caption = backFolderCaption;
					backPhoto.IsBackDirectory = true;

					photos.Add(backPhoto);

					allPhotos.Add(backPhoto);
					photosToSelect.Add(backPhoto);
				}
			}

			photos.Add(p);
		}

		/// <summary>
		/// True only for a folder with at least one entry, which includes its back entry.
		/// </summary>
		public bool CanEnterDirectory(string path)
		{
			PaginatedPhotoList photos = photosByFolder[path] as PaginatedPhotoList;

			return (photos != null && photos.Count > 0);
		}
		#endregion

		#region Properties

		public ArrayList AllPhotos
		{
			get
			{
				return allPhotos;
			}
		}

		public PaginatedPhotoList PhotosToSelect
		{
			get
			{
				return photosToSelect;
			}
		}

		public PaginatedPhotoList PhotosToChange
		{
			get
			{
				return photosToChange;
			}
		}

    public PaginatedPhotoList PhotosToManage
    {
      get
      {
        return photosToManage;
      }
    }

		public PaginatedPhotoList CurrentPhotos
		{
			get
			{
				return currentPhotos;
			}
		}

		public PaginatedPhotoList CurrentPhotosToChange
		{
			get
			{
				return currentPhotosToChange;
			}
		}

		public bool SearchCompleted
		{
			// A zero timeout tests the event without blocking.
			get { return searchCompletedEvent.WaitOne(0, false); }
		}

		public bool LoadCompleted
		{
			get { return loadCompletedEvent.WaitOne(0, false); }
		}

		public bool CanProcess
		{
			get
			{
				return canProcessOrderEvent.WaitOne(0, false);
			}
		}

		public bool AutoSelect
		{
			get
			{
				return autoSelect;
			}
		}

		public bool CompleteSearchBeforeLoad
		{
			get
			{
				return completeSearchBeforeLoad;
			}

			set
			{
				completeSearchBeforeLoad = value;
			}
		}

		public bool VerticalMode
		{
			get
			{
				return verticalMode;
			}

			set
			{
				verticalMode = value;
			}
		}

		public string Folder
		{
			get
			{
				return folder;
			}

			set
			{
				folder = value;
			}
		}

		public Drawing.Size TinyImageSize
		{
			get
			{
				return tinyImageSize;
			}

			set
			{
				tinyImageSize = value;
			}
		}

		public Drawing.Size ThumbImageSize
		{
			get
			{
				return thumbImageSize;
			}

			set
			{
				thumbImageSize = value;
			}
		}

		public long MinimumFileSizeInKb
		{
			get
			{
				return minimumFileSizeInKb;
			}

			set
			{
				minimumFileSizeInKb = value;
			}
		}

		public WaitHandle SearchCompletedEvent
		{
			get
			{
				return searchCompletedEvent;
			}
		}

		public string ErrorThumbImagePath
		{
			get
			{
				return errorThumbImagePath;
			}

			set
			{
				errorThumbImagePath = value;
			}
		}

		public string FolderThumbImagePath
		{
			get
			{
				return folderThumbImagePath;
			}

			set
			{
				folderThumbImagePath = value;
			}
		}

    public string FolderWithoutImagesThumbImagePath
    {
      get
      {
        return folderWithoutImagesThumbImagePath;
      }

      set
      {
        folderWithoutImagesThumbImagePath = value;
      }
    }

    public string BackFolderThumbImagePath
    {
      get
      {
        return backFolderThumbImagePath;
      }

      set
      {
        backFolderThumbImagePath = value;
      }
    }

		/// <summary>
		/// Set by a failed search or load; BeginLoad leaves it as it is, and while it is true
		/// LoadPhotos returns without loading.
		/// </summary>
		public bool Error
		{
			get
			{
				return error;
			}

			set
			{
				error = value;
			}
		}

		/// <summary>
		/// UsePhotosToSelect views this folder's list when it is non-empty; BeginSession resets it
		/// to empty.
		/// </summary>
		public string CurrentFolder
		{
			get
			{
				return currentFolder;
			}

			set
			{
				currentFolder = value;
			}
		}

		public string BackFolderCaption
		{
			get
			{
				return backFolderCaption;
			}

			set
			{
				backFolderCaption = value;
			}
		}

    public bool AddDemoText
    {
      get
      {
        return addDemoText;
      }

      set
      {
        addDemoText = value;
      }
    }

    public bool UseCache
    {
      get
      {
        return useCache;
      }

      set
      {
        useCache = value;
      }
    }

    public int NoOfPhotos
    {
      get 
      {
        return noOfPhotos;
      }
    }
    #endregion
  }

	#region PositionPhotoComparer

	/// <summary>
	/// Orders photos by their index in the given list; photos absent from it sort after all listed
	/// ones.
	/// </summary>
	public class PositionPhotoComparer : IComparer
	{
		private ArrayList photos = null;

		public PositionPhotoComparer(ArrayList photos)
		{
			this.photos = photos;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			Photo a = (Photo) x;
			Photo b = (Photo) y;

			int xIndex = photos.IndexOf(a);
			int yIndex = photos.IndexOf(b);

			// Covers equal indices, including two absent photos, which both have -1.
			if (xIndex == yIndex)
				return 0;

			// With list [A, B], comparing B with A gives 1 - 0 = 1; comparing A with an absent X
			// gives -1, and X with A gives 1.
			if (xIndex >= 0 && yIndex >= 0)
				return xIndex - yIndex;
			else if (yIndex < 0)
				return -1;
			else
				return 1;
		}

		#endregion
	}

	#endregion

  /// <summary>
  /// Rewrites the selected images that were rotated or changed, counting them first so progress and
  /// preconditions match the work done.
  /// </summary>
  public class PrepareImagesForBurnWorkerThread: WorkerThread
  {
    private PhotoManager photoManager = null;
    private int jpegQuality = 90;
    private int noOfImagesToPrepare = 0;

    public PrepareImagesForBurnWorkerThread(PhotoManager photoManager, int jpegQuality)
    {
      this.photoManager = photoManager;
      this.jpegQuality = jpegQuality;
    }

    private bool HasToPreparePhoto(Photo p)
    {
      // Angle above zero means rotated; Changed covers other edits.
      return p.Angle>0 || p.Changed;
    }

    private int GetNoOfImagesToPrepare()
    {
      int result = 0;

      foreach(Photo p in photoManager.PhotosToChange)
      {
        if(HasToPreparePhoto(p))
          result++;
      }

      return result;
    }

    protected override void OnInitializeWork()
    {
      base.OnInitializeWork();
      // Counted once here; the count matches DoWork's steps as long as PhotosToChange and the
      // photos' flags do not change in between.
      this.noOfImagesToPrepare = GetNoOfImagesToPrepare();
    }

    protected override bool CheckPreconditions()
    {
      // With nothing to prepare, this returns false.
      return noOfImagesToPrepare>0;
    }

    protected override Int32 GetProgressMaximum()
    {
      return noOfImagesToPrepare;
    }

    protected override void DoWork()
    {
      foreach(Photo p in photoManager.PhotosToChange)
      {
        if(HasToPreparePhoto(p))
        {
          // Called before each image, not during one.
          this.CheckForSafeTerminate();

          // Passes the photo's commands, crop region and angle to PrepareImage for the file at
          // FullImagePath.
          PhotoCommandHelper.PrepareImage(p.FullImagePath, p.Commands, p.CropRegion, p.Angle);
          
          IncProgressValue(1);
        }
      }
    }
  }
}
