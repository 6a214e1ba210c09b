/*
 * Renumbers the selected photos so their Position values follow a fixed sort order. The step only
 * builds the job, and the job does the work. OnExecute sorts the photo loader's selected items
 * with a comparison and then writes positions 0, 1, 2 and so on back in that order. Two photos are
 * ordered by their names, compared in chunks of digits and non-digits. Other media items fall back
 * to SystemPosition and then Position through CompareWith, which tries each key in turn and then
 * an optional final comparison.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	/// <summary>
	/// Runs only on Brameren labs when manual sorting is off, and renumbers the selected photos into
	/// a deterministic order.
	/// </summary>
	internal class AutoSortPhotosViewStep : ExecuteJobViewStep
	{
		/// <summary>
		/// Always false, whatever the state of the order.
		/// </summary>
		public override bool DisplayGoingBack()
		{
			return false;
		}

		protected override bool Display()
		{
			return DiLandApp.Core.SystemSettings.IsBramerenLab && !DiLandApp.Core.Settings.SortPhotosEnabled;
		}

		protected override Job GetJob()
		{
			// The job gets the navigator's shared view state, so the positions it writes land on
			// the same photo items the later steps read.
			return new AutoSortPhotosJob(this.ViewNavigator.ViewState);
		}

		internal class AutoSortPhotosJob : Job
		{
			/// <summary>
			/// Kept from construction. OnExecute reads its photo loader only when the job runs.
			/// </summary>
			private OrderViewState viewState;

			public AutoSortPhotosJob(OrderViewState viewState)
			{
				this.viewState = viewState;
			}

			protected override void OnExecute()
			{
				// Comparison<T> is contravariant, so this Comparison<MediaItem> can be passed to
				// List<PhotoItem>.Sort.
				Comparison<MediaItem> comparer = new Comparison<MediaItem>((a, b) =>
				{
					PhotoItem ha = a as PhotoItem;
					PhotoItem hb = b as PhotoItem;

					if (ha != null && hb != null)
					{
						// When both items are photos, only the name comparison decides.
						// CompareWith is given no key functions, so it goes straight to the name
						// comparer passed as its last comparer.
						return CompareWith(ha, hb, AlphanumPhotoNameComparer);
					}
					// For anything else, SystemPosition decides first and Position breaks ties.
					// Items equal on both compare as 0.
					return CompareWith(a, b, null,
                                        x => x.SystemPosition,
                                        x => x.Position);                    
				});

				List<PhotoItem> photos = this.viewState.PhotoLoader.GetSelectedItems();
				// Sort is not stable, so photos whose names compare as equal may come out in
				// either order.
				photos.Sort(comparer);
				// Positions are rewritten densely from 0. For example, three selected photos get
				// 0, 1 and 2 whatever values they held before.
				int i = 0;
				foreach (PhotoItem photo in photos)
				{
					photo.Position = i++;
				}
			}

		    /// <summary>
		    /// Compares names chunk by chunk. A chunk is a maximal run of characters that are all
		    /// digits or all non-digits, judged by the chunk's first character. Digit chunks that
		    /// both parse as Int32 compare as numbers, so a chunk "2" comes before "10". Every
		    /// other pair of chunks compares as case-insensitive text. The first unequal pair of
		    /// chunks decides the result.
		    /// </summary>
		    private int AlphanumPhotoNameComparer(PhotoItem p1, PhotoItem p2)
		    {
                string s1 = p1.Name;
                string s2 = p2.Name;
                int len1 = s1.Length;
                int len2 = s2.Length;
                int marker1 = 0;
                int marker2 = 0;

                // Walk through two the strings with two markers.
                while (marker1 < len1 && marker2 < len2)
                {
                    char ch1 = s1[marker1];
                    char ch2 = s2[marker2];

                    // Some buffers we can build up characters in for each chunk.
                    char[] space1 = new char[len1];
                    int loc1 = 0;
                    char[] space2 = new char[len2];
                    int loc2 = 0;

                    // Walk through all following characters that are digits or
                    // characters in BOTH strings starting at the appropriate marker.
                    // Collect char arrays.
                    do
                    {
                        space1[loc1++] = ch1;
                        marker1++;

                        // Stopping at the end of the string keeps the index in range. The last
                        // chunk then simply ends with the name.
                        if (marker1 >= len1)
                            break;
                        ch1 = s1[marker1];
                    } while (Char.IsDigit(ch1) == Char.IsDigit(space1[0]));

                    // Each side is chunked on its own, so the two chunks can differ in length and
                    // in kind.
                    do
                    {
                        space2[loc2++] = ch2;
                        marker2++;

                        if (marker2 >= len2)
                            break;
                        ch2 = s2[marker2];
                    } while (Char.IsDigit(ch2) == Char.IsDigit(space2[0]));

                    // Convert collected array chunks into strings.
                    string chunk1 = new string(space1);
                    string chunk2 = new string(space2);

                    int result;

                    // If both are numeric, convert to Int32.
                    // Else string comparison.
                    if (Char.IsDigit(space1[0]) && Char.IsDigit(space2[0]))
                    {
                        int thisNumericChunk, thatNumericChunk;
                        // Digit runs too long for Int32 fail to parse, and such pairs fall back to
                        // the text comparison.
                        bool parsed1 = Int32.TryParse(chunk1, out thisNumericChunk);
                        bool parsed2 = Int32.TryParse(chunk2, out thatNumericChunk);
                        if (parsed1 && parsed2)
                            result = thisNumericChunk.CompareTo(thatNumericChunk);
                        else
                            result = String.Compare(chunk1, chunk2, true);
                    }
                    else
                    {
                        result = String.Compare(chunk1, chunk2, true);
                    }

                    // If not 0 return value. If 0, keep going.
                    if (result != 0)
                        return result;
                }
                // Got here, therefore all equal up to length of shortest
                return len1 - len2;
            }

		    /// <summary>
		    /// Applies each key function in order and returns the first non-zero CompareTo result.
		    /// If every key ties, it returns lastComparer's result when one is given, or 0
		    /// otherwise. For example, with SystemPosition 3 and 3 and Position 1 and 4, the second
		    /// key gives a negative result.
		    /// </summary>
		    private int CompareWith<T>(T item1, T item2, Comparison<T> lastComparer, params Func<T, IComparable>[] funcs)
		    {
		        foreach (Func<T, IComparable> func in funcs)
		        {
		            IComparable value1 = func(item1);
		            IComparable value2 = func(item2);
		            int result = value1.CompareTo(value2);
                    
                    if (result != 0)
                    {
		                return result;
		            }
                    
		        }
                if (lastComparer != null)
                {
                    return lastComparer(item1, item2);
		        }
		        return 0;
		    }
		}
	}
}
