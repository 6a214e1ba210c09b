/*
 * Holds one template theme: a named set of page layouts tied to a theme directory. The layout
 * queries all enumerate Layouts through FilterLayouts, so they share its order. Image lookups
 * resolve files either from the theme's Foregrounds folder or from a shared SampleImages folder.
 * The sample folder is rotated by a static counter that every instance shares.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
	public class TemplateTheme
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Name = string.Empty;

		public TemplateLayout[] Layouts;


		/// <summary>
		/// Yields each entry of Layouts in array order.
		/// </summary>
		private IEnumerable<TemplateLayout> FilterLayouts(string styleId, string layoutGroupId)
		{
			foreach (var layout in this.Layouts)
			{
				yield return layout;
			}
		}


		/// <summary>
		/// Scans the layouts once, tracking the smallest and largest NumberOfImages. For example,
		/// counts 3, 1, 4 give the range 1 to 4.
		/// </summary>
		public Range<int> GetPageImageRange(string layoutGroupId)
		{
			int min = 0;
			bool hasMin = false;
			int max = 0;

			foreach (var layout in FilterLayouts(null, layoutGroupId))
			{
				var numberOfImages = layout.NumberOfImages;

				// An empty layout list gives the range 0 to 0; a layout with no images pins min at 0.
				if (!hasMin || min > numberOfImages) min = numberOfImages;
				hasMin = true;
				if (max == 0 || max < numberOfImages) max = numberOfImages;
			}

			return new Range<int>(min, max);
		}


		/// <summary>
		/// Static, so every TemplateTheme instance advances the same sample-image rotation.
		/// </summary>
		private static int globalRandom = 0;
		public string GetRandomPageTemplateId(string layoutGroupId, int seed)
		{
			TemplateLayout[] pagetemplates = FilterLayouts(null, layoutGroupId).ToArray();

			//randomize
			System.Random r = new System.Random(seed);
			var randomindex = r.Next(pagetemplates.Length);

			var pageLayout = pagetemplates[randomindex];

			return pageLayout != null ? pageLayout.Id : null;
		}



		/// <summary>
		/// Picks out the layouts whose image count matches exactly, in Layouts order.
		/// </summary>
		public List<TemplateLayout> GetPageTemplatesByNoOfImages(string styleId, string layoutGroupId, int noOfImages)
		{
			return FilterLayouts(styleId, layoutGroupId).Where(l => l.NumberOfImages == noOfImages).ToList();
		}

		public bool HasAllDifferentOrientations(string layoutGroupId)
		{
			var previousOrientations = new HashSet<string>();

			foreach (var layout in FilterLayouts(null, layoutGroupId))
			{
				// Builds the key from the horizontal and vertical counts. Two layouts that are
				// both 2 by 1 both give "2_1", so the method returns false.
				var thisOrientation = layout.HorizontalImages.ToString() + "_" + layout.VerticalImages.ToString();

				if (previousOrientations.Contains(thisOrientation)) return false;

				previousOrientations.Add(thisOrientation);
			}

			return true;
		}

		#region Properties

		public string Id
		{
			// The theme's identity is its directory name. It is null until Directory is assigned.
			get { return (Directory != null ? Directory.Name : null); }
		}

		internal DirectoryInfoEx Directory { get; set; }
		internal DirectoryInfoEx ForegroundsDirectory
		{
			get { return Directory.GetChildDirectory("Foregrounds"); }
		}
		internal FileInfoEx IconFile
		{
			get { return Directory.GetChildFile("Image.png"); }
		}

		internal DirectoryInfoEx SampleImagesDirectory
		{
			get { return DiLandRepository.Current.GraphicsDirectory.GetChildDirectory("SampleImages"); }
		}



		#endregion

		#region Image Methods

		public List<TemplateLayout> GetAllPageTemplates()
		{
			List<TemplateLayout> layouts = new List<TemplateLayout>();
			foreach (TemplateLayout l in Layouts)
			{
				layouts.Add(l);
			}

			return layouts;
		}
		
		public FileInfoEx GetSampleImage()
		{
			return GetRandomLayoutImage();
		}

		public ImageSource GetImage(PageImageSource source, string id, Size size)
		{
			FileInfoEx file = null;

			if (source == PageImageSource.Default)
			{
				file = GetRandomLayoutImage();
			}
			else
			{
				DirectoryInfoEx foldersDirectory = null;

				// Only the Foreground source resolves a folder; any other non-default source
				// leaves file null, so the method returns null.
				if (source == PageImageSource.Foreground) foldersDirectory = ForegroundsDirectory;

				if (foldersDirectory != null) file = foldersDirectory.GetChildFile(id);
			}

			if (file != null && file.Exists)
			{
				var uri = new System.Uri(file.FullName);

				// An empty size loads the file directly by URI; any other size goes through
				// ImagingUtils.
				if (size.IsEmpty)
				{
					return new System.Windows.Media.Imaging.BitmapImage(uri);
				}

				return ValnoRa.Base.Imaging.ImagingUtils.OpenImage(file.FullName).BitmapSource;
			}

			return null;
		}



		public TemplateLayout GetPageTemplateById(string layoutId)
		{
			foreach (var layout in this.Layouts)
			{
				// Matching is ordinal and case-insensitive, and the first match wins.
				if (layout.Id.Equals(layoutId, System.StringComparison.OrdinalIgnoreCase)) return layout;
			}

			return null;
		}

		private FileInfoEx GetRandomLayoutImage()
		{
			List<FileInfoEx> sampleImages = new List<FileInfoEx>();
			FileInfoEx[] sampleimages = this.SampleImagesDirectory.GetFiles("*").ToArray();
			foreach (FileInfoEx sampleimage in sampleimages)
			{
				sampleImages.Add(sampleimage);
			}
			
			// The counter advances before use and wraps after the last file. With three files,
			// successive calls return indexes 1, 2, 0, 1 and so on.
			globalRandom++;
			if (globalRandom > (sampleImages.Count - 1)) globalRandom = 0;
			
			return sampleImages[globalRandom];
		}
		#endregion
	}
}
