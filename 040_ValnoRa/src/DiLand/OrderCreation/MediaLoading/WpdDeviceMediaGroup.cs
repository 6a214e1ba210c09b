/*
 * Presents a folder on a portable device as a media group whose contents come in one of two
 * shapes, chosen by groupByFolders. In folder mode each enumeration yields a child
 * WpdDeviceMediaGroup for each kept subfolder, followed by a photo item for each file. In flat
 * mode it builds photo items from the folder's GetAllFiles result, optionally bucketed by year and
 * month, and a preload job first walks the folder tree level by level. Both modes and the preload
 * job skip folders named in the same ignore list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Libraries.PortableDeviceLib;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;using System.Threading;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using System.IO;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	internal class WpdDeviceMediaGroup : MediaGroup
	{
		private readonly Order order;
		private readonly PortableDeviceFolder wpdFolder;
		/// <summary>
		/// When true, folder-mode enumeration goes through ExtractRoot and drops subfolders that
		/// have no children.
		/// </summary>
		private readonly bool isRoot;
		/// <summary>
		/// Not readonly: each enumeration resets it from the device folder's current name.
		/// </summary>
		private string name;
		private readonly bool groupByFolders;

		public WpdDeviceMediaGroup(Order order, PortableDeviceFolder wpdFolder, bool isRoot, WpdDeviceMediaGroup parent, bool groupByFolders)
			: base (parent)
		{
			this.order = order;
			this.wpdFolder = wpdFolder;
			this.name = wpdFolder.Name;
			this.isRoot = isRoot;
			this.groupByFolders = groupByFolders;
		}

		public override string Name
		{
			get
			{
				return this.name;
			}
		}

		public override FrameworkElement CreateControl()
		{
			return new ShellFolderControl();
		}

		public override Base.Jobs.Job GetPreloadJob()
		{
			// Only flat mode gets a preload job; folder mode returns null.
			if (this.groupByFolders)
				return null;

			return new PreloadWpdDeviceMediaGroupJob(this.wpdFolder, GetFoldersToIgnore());
		}

		private class PreloadWpdDeviceMediaGroupJob : Job
		{
			private readonly string[] foldersToIgnore;
			private readonly PortableDeviceFolder rootFolder;

			public PreloadWpdDeviceMediaGroupJob(PortableDeviceFolder rootFolder, string[] foldersToIgnore)
			{
				this.foldersToIgnore = foldersToIgnore;
				this.rootFolder = rootFolder;
			}

			public override bool ProgressSupported
			{
				get { return true; }
			}

			protected override System.Threading.ApartmentState GetThreadApartmentState()
			{
				return System.Threading.ApartmentState.MTA;
			}

			protected override void OnExecute()
			{
				// Despite its name this is a breadth-first level list: each pass of the loop
				// handles one depth, then is replaced by the subfolders found at that depth.
				var stack = new List<PortableDeviceFolder>();
				stack.Add(this.rootFolder);

				while (stack.Count > 0)
				{
					var progress = 0;
					this.ReportProgress(0, stack.Count);
					var children = new List<PortableDeviceFolder>();

					// The first pass only counts children of kept folders, so the second pass can
					// report progress against a total; with 3 and 5 children, totalChildren is 8.
					var totalChildren = 0;
					foreach (var thisFolder in stack)
					{
						// Matching is case-insensitive and on the folder's own name only, so an
						// ignored folder is neither counted, loaded nor descended into.
						if (!this.foldersToIgnore.Any(x => thisFolder.Name.Equals(x, StringComparison.OrdinalIgnoreCase)))
						{
							totalChildren += thisFolder.CountChildren();
							this.ReportProgress(progress++, stack.Count);
						}
					}

					progress = 0;
					foreach (var thisFolder in stack)
					{
						if (!this.foldersToIgnore.Any(x => thisFolder.Name.Equals(x, StringComparison.OrdinalIgnoreCase)))
						{
							thisFolder.LoadChildren(() => this.ReportProgress(progress++, totalChildren));
							children.AddRange(thisFolder.Children.OfType<PortableDeviceFolder>().ToList());
						}
					}

					// The loop ends once a level yields no subfolders.
					stack = children.ToList();
				}
			}
		}

		protected IEnumerable<MediaItem> EnumAllItems()
		{
			var foldersToIgnore = GetFoldersToIgnore();

			this.name = this.wpdFolder.Name;
			wpdFolder.LoadChildren(null);

			// Files are gathered through GetAllFiles with the same ignore list the preload job
			// used.
			var allFiles = wpdFolder.GetAllFiles(foldersToIgnore);
			var pos = 0;
			
			var itemsList = new List<WpdDeviceItemPhotoItem>();
			// Items are sorted by name and numbered 0, 1, 2 in that order.
			foreach (var iFile in allFiles.OrderBy(x => x.Name).ToList())
			itemsList.Add(new WpdDeviceItemPhotoItem(this.order, iFile, this) { SystemPosition = 1, Position = pos++, });

			// Years run newest first. A year with more than 100 photos is split into month groups
			// from December to January, keeping only months that have photos; 101 photos in 2021
			// could give "2021-12" and "2021-03". A year with 100 or fewer photos stays a single
			// group.
			if (DiLandApp.Core.Features.AutoGroupApplePhotosByDateIfNeeded)
			{
				var yearsList = new List<MediaItem>();
				foreach (var year in itemsList.Select(x => x.DateTaken.Year).Distinct().OrderByDescending(x => x).ToList())
				{
					var photosByYear = itemsList.Where(x => x.DateTaken.Year == year).ToList();
					if (photosByYear.Count > 100)
					{
						var monthsList = new List<MediaItem>();
						foreach (var month in Enumerable.Range(1, 12).OrderByDescending(x => x).ToList())
						{
							var photosByMonth = photosByYear.Where(x => x.DateTaken.Month == month).ToList();
							if (photosByMonth.Count > 0)
								monthsList.Add(new ListMediaGroup(this, year + "-" + month.ToString("00"), photosByMonth.Cast<MediaItem>().ToList()));
						}

						// The pos counter is reused, so positions restart at 0 within each month
						// list and again for the year list.
						pos = 0;
						foreach (var sub in monthsList.OfType<ListMediaGroup>())
							sub.Position = pos++;

						yearsList.Add(new ListMediaGroup(this, year.ToString(), monthsList.ToList()));
					}
					else
						yearsList.Add(new ListMediaGroup(this, year.ToString(), photosByYear.Cast<MediaItem>().ToList()));
				}

				pos = 0;
				foreach (var sub in yearsList.OfType<ListMediaGroup>())
					sub.Position = pos++;

				return yearsList;
			}

			return itemsList.ToList();
		}

		protected override IEnumerable<MediaItem> EnumItems()
		{
			if (this.groupByFolders)
				return EnumItemsByFolders();

			return EnumAllItems();
		}

		private IEnumerable<MediaItem> EnumItemsByFolders()
		{
			var foldersToIgnore = GetFoldersToIgnore();

			this.name = this.wpdFolder.Name;
			// Because this method is an iterator, loading and filtering run only when enumeration
			// starts, not when EnumItems returns.
			wpdFolder.LoadChildren(null);

			var children = new List<PortableDeviceFolder>();
			var files = new List<PortableDeviceFile>();

			var root = this.wpdFolder;
			if (this.isRoot)
				root = this.wpdFolder.ExtractRoot();

			foreach (var iChild in root.Children)
			{
				var asFolder = iChild as PortableDeviceFolder;
				if (asFolder != null)
				{
					var name = asFolder.Name;
					// Besides ignored names, any folder whose name starts with a dot is skipped.
					if (!foldersToIgnore.Any(x => name.Equals(x, StringComparison.OrdinalIgnoreCase)) && !name.StartsWith("."))
					{
						var add = true;
						// At the root each candidate subfolder is loaded just to test whether it
						// is empty; empty ones are left out.
						if (this.isRoot)
						{
							add = false;
							asFolder.LoadChildren(null);
							if (asFolder.Children.Count > 0)
								add = true;
						}

						if (add)
							children.Add(asFolder);
					}
				}
				else
				{
					var asFile = iChild as PortableDeviceFile;
					if (asFile != null)
						files.Add(asFile);
				}
			}

			// One counter spans folders and files, so files take positions after all folders;
			// SystemPosition 0 versus 1 also separates the two kinds.
			var pos = 0;

			foreach (var iFolder in children.OrderBy(x => x.Name).ToList())
			{
				// Child groups are never root and inherit this group's grouping mode.
				yield return new WpdDeviceMediaGroup(this.order, iFolder, false, this, this.groupByFolders) { SystemPosition = 0, Position = pos++ };
			}

			foreach (var iFile in files.OrderBy(x => x.Name).ToList())
			{
				yield return new WpdDeviceItemPhotoItem(this.order, iFile, this) { SystemPosition = 1, Position = pos++, };
			}
		}

		private string[] GetFoldersToIgnore()
		{
			// If this file exists beside the executable, each non-empty line is a folder name and
			// the file replaces the built-in list entirely.
			var exludedFolderTextFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AndroidNoMedia.txt");

			if (File.Exists(exludedFolderTextFile))
				return File.ReadAllLines(exludedFolderTextFile).Where(x => x.HasContent()).ToArray();
			
			return new[] { "Android", "sys", "temp", "LOST.DIR", "bin", "RECYCLER", "cities", "system", "networkconfig", "Movies", "Music", "Notifications", "Ringtones", "Playlists", "Alarms", "Podcasts", "Samsung", "Sounds" };
		}

		public override bool IsConnectedOrDefault()
		{
			// Returns true when the first connected device in a freshly refreshed collection has a
			// root; it does not compare that device with this group's folder.
			var collection = new PortableDeviceCollection();
			collection.Refresh();

			var device = PortableDevice.GetFirstConnected(collection);
			if (device != null)
			{
				var root = device.GetRoot();
				if (root != null)
					return true;
			}

			return false;
		}
	}
}
