/*
 * Wraps an event photo as an editable order item. The item's settings are loaded from the photo:
 * pixel size, date, rotation, product, frame, crop, commands and visibility. Save writes back only
 * the values that differ and reports whether anything changed. A cloned item swaps in a fresh copy
 * of the photo when it saves, and SwitchProductAndFrame toggles between the event's horizontal and
 * vertical defaults.
 */
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	internal class EventPhotoItem : PhotoItem
	{
		private readonly string fullFileName;
		/// <summary>
		/// Set only by GetClonedInternal; it makes Save work on a copy of the photo instead of the
		/// shared original.
		/// </summary>
		private readonly bool isCloned;
		private EventPhoto eventPhoto;

		public EventPhotoItem(Order order, MediaGroup parent, EventPhoto eventPhoto, bool isCloned = false)
			: base(order, parent)
		{
			this.eventPhoto = eventPhoto;
			// A new GUID per instance, so each item, clones included, gets its own file name.
			fullFileName = Guid.NewGuid() + ".jpg";
			this.isCloned = isCloned;
			// The fields are assigned first so that any override reached from Initialize sees
			// them.
			Initialize();
		}

		public override void SwitchProductAndFrame()
		{
			// Without an acquisition event there are no defaults to toggle between, so nothing
			// changes.
			if (eventPhoto.PhotoAcquisition != null &&
			    eventPhoto.PhotoAcquisition.Event != null)
			{
				var ev = eventPhoto.PhotoAcquisition.Event;
				// If both orientations use the same frame, the crop still fits and is kept.
				var isCropToResetNeeded = ev.DefaultFrameForHorizontalPhotos != ev.DefaultFrameForVerticalPhotos;
				// A swap happens only when the current product and frame match one default pair
				// exactly; any other combination is left untouched.
				if (Product == ev.DefaultProductForHorizontalPhotos &&
				    ProductFrame == ev.DefaultFrameForHorizontalPhotos)
				{
					Product = ev.DefaultProductForVerticalPhotos;
					ProductFrame = ev.DefaultFrameForVerticalPhotos;
					if (isCropToResetNeeded)
					{
						ResetCrop();
					}
				}
				else if (Product == ev.DefaultProductForVerticalPhotos &&
				         ProductFrame == ev.DefaultFrameForVerticalPhotos)
				{
					Product = ev.DefaultProductForHorizontalPhotos;
					ProductFrame = ev.DefaultFrameForHorizontalPhotos;
					if (isCropToResetNeeded)
					{
						ResetCrop();
					}
				}
			}
		}
		

		public override bool Banned
		{
			// Banned is true only when the base says so and the item is visible.
			get { return base.Banned && Visible; }
		}
		public override string ComparisionId
		{
			get { return eventPhoto.Oid.ToString(); }
		}
		public EventPhoto EventPhoto
		{
			get { return eventPhoto; }
		}
		public override bool Exists
		{
			get { return true; }
		}
		public override FileInfoEx FullFile
		{
			get { return eventPhoto.OriginalFullFileToUse; }
		}
		public override string GroupComparisionId
		{
			get { return eventPhoto.Oid.ToString(); }
		}
		public bool HasToExportPhotosToClient { get; private set; }
		public override string Name
		{
			get { return eventPhoto.DisplayedName; }
		}

		public override string SortId
		{
			get { return eventPhoto.SortId; }
		}

		protected override string FullFileName
		{
			get { return fullFileName; }
		}

		public override void Copy()
		{
			Copied = true;
		}

		/// <summary>
		/// Returns true if any field was written to the photo or its tags changed.
		/// HasToExportPhotosToClient is set when visibility or tags changed.
		/// </summary>
		public bool Save(bool saveVisibleProperty)
		{
			var saveNeeded = false;
			if (isCloned)
			{
				// The tags are captured before cloning so they can be re-applied to the copy,
				// which also gets its own copy number.
				var tags = eventPhoto.Tags.ToList();
				eventPhoto = (EventPhoto) eventPhoto.Clone(true);
				eventPhoto.CopyNumber = DomainHelper.GetCopyNumber(eventPhoto.Session, eventPhoto.PhotoAcquisition.Group, eventPhoto.Number);
				eventPhoto.ReplaceTags(tags);
			}
			if (eventPhoto.CropRect != CropRect)
			{
				eventPhoto.CropRect = CropRect;
				saveNeeded = true;
			}
			if (saveVisibleProperty)
			{
				// Visibility follows quantity: for example, Quantity 3 on a hidden photo makes it
				// visible, and Quantity 0 on a visible one hides it.
				if (
					(Quantity > 0 && !eventPhoto.Visible) ||
					(Quantity == 0 && eventPhoto.Visible)
					)
				{
					eventPhoto.Visible = Quantity > 0;
					HasToExportPhotosToClient = true;
					saveNeeded = true;
				}
			}
			var commandsString = ImageCommandUtils.ConvertCommandsToString(Commands);
			// Commands are compared case-insensitively, so a change of case alone does not count
			// as a change.
			if (!string.Equals(eventPhoto.Commands, commandsString, StringComparison.OrdinalIgnoreCase))
			{
				eventPhoto.Commands = commandsString;
				saveNeeded = true;
			}

			// Angle is truncated to int both for the comparison and for the value stored.
			if (eventPhoto.RotationAngle != (int)Angle)
			{
				eventPhoto.RotationAngle = (int) Angle;
				saveNeeded = true;
			}

			if (eventPhoto.FineRotationAngle != FineRotationAngle)
			{
				eventPhoto.FineRotationAngle = FineRotationAngle;
				saveNeeded = true;
			}

			if (eventPhoto.Product != Product)
			{
				eventPhoto.Product = Product;
				saveNeeded = true;
			}

			if (eventPhoto.ProductFrame != ProductFrame)
			{
				eventPhoto.ProductFrame = ProductFrame;
				saveNeeded = true;
			}
			
			if (eventPhoto.TagsChanged)
			{
				saveNeeded = true;
				HasToExportPhotosToClient = true;
			}

			return saveNeeded;
		}

		protected override OrderLineImage CreateOrderLineImage()
		{
			return new OriginalEventPhotoOrderLineImage(order.Session)
				   	{
				   		EventPhoto = eventPhoto
				   	};
		}

		protected override PhotoItem GetClonedInternal()
		{
			return new EventPhotoItem(order, Parent, eventPhoto, true);
		}

		protected override FileInfoEx GetFileToUseByWidth(int width)
		{
			// The width is ignored; the tiny original is always returned.
			return eventPhoto.OriginalTinyFile;
		}

		public override FileInfoEx GetReducedFile()
		{
			return eventPhoto.OriginalTinyFile;
		}

		protected override void InitializeInternal()
		{
			PixelSize = new Size(eventPhoto.PixelWidth, eventPhoto.PixelHeight);
			DateTaken = eventPhoto.DateTaken;
			Angle = eventPhoto.RotationAngle;
			// Quantity mirrors visibility: 1 when visible, 0 when hidden.
			FineRotationAngle = (int) eventPhoto.FineRotationAngle;
			Product = eventPhoto.Product;
			ProductFrame = eventPhoto.ProductFrame;
			CropRect = eventPhoto.CropRect;
			Commands.ReplaceWithRange(ImageCommandUtils.ConvertStringToCommands(eventPhoto.Commands));
			// An empty stored crop is reset only after the product and frame have been restored.
			if (CropRect.IsEmpty)
			{
				ResetCrop();
			}
			Quantity = eventPhoto.Visible ? 1 : 0;
		}
	}
}
