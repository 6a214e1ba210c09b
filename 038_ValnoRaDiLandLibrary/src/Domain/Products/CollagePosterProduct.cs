/*
 * Defines a poster that holds a collage of photos. It tightens the poster's accepted-photo limit
 * to a hard cap of 60 and reports anything larger as a validation error. Its presentation category
 * and icon are chosen from whether the default output channel is a panorama, together with the
 * orientation.
 */
using System;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.IO;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	[CreableType("S_Config_Products_Collage_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class CollagePosterProduct : PosterProduct
	{
		/// <summary>
		/// This is the upper bound that AddValidationErrors enforces on the configured
		/// MaxNoOfAcceptedPhotos.
		/// </summary>
		public const int AllowedMaxNoOfAcceptedPhotos = 60;

		public CollagePosterProduct(Session session)
			: base(session)
		{
		}

		public override bool SupportsAutoMinQuantityAndIncrement
		{
			get
			{
				// The answer comes entirely from the default output channel; this product adds no
				// rule of its own.
				return DefaultOutputProfileChannel.SupportsAutoMinQuantityAndIncrement;
			}
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);

			// The inherited getter clamps the value to at least 1, so only the upper bound needs
			// checking here. A value of 61 adds an error, while 60 passes.
			if (MaxNoOfAcceptedPhotos > AllowedMaxNoOfAcceptedPhotos)
			{
				add(LocManager.GetString("S_Config_Products_MaxNumberOfPhotos", AllowedMaxNoOfAcceptedPhotos));
			}
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
		{
			OutputProfileChannel channel = DefaultOutputProfileChannel;

			// With no default channel the plain collage category is used, as in
			// GetDefaultIconName.
			if (channel != null && channel.IsPanorama)
				return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PanoramicCollages);

			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Collages);
		}

		protected override string GetDefaultIconName()
		{
			OutputProfileChannel channel = DefaultOutputProfileChannel;

			// There are four icons in all: panorama or plain, each in a horizontal and a vertical
			// version.
			if (channel != null && channel.IsPanorama)
			{
				if (Orientation == ProductOrientation.Horizontally)
					return "PanoCollageH.png";
				
				return "PanoCollageV.png";
			}

			if (Orientation == ProductOrientation.Horizontally)
				return "CollageH.png";
			
			return "CollageV.png";
		}
	}
}
