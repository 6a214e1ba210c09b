using ValnoRa.DiLand.Library.Domain.OutputProfiles;

namespace ValnoRa.DiLand.Library.Domain.Products {
	/// <summary>
	/// Represents a product item type 
	/// </summary>
	public interface IPassportPhotoProduct {

		/// <summary>
		/// Gest or sets a flag for validation report
		/// </summary>
		bool DisplayValidationReport { get; set; }

		/// <summary>
		/// Gets or sets the expected passport background
		/// </summary>
		string ExpectedPassportBackground { get; set; }

		/// <summary>
		/// Gets or sets the kind of face in the product as <see cref="PassportPhotoProductFaceType"/>
		/// </summary>
		PassportPhotoProductFaceType FaceType { get; set; }
		/// <summary>
		/// These members have no summary. Their meaning rests on the implementing product.
		/// </summary>
		bool IncludesPortrait { get; set; }
		/// <summary>
		/// This property is get-only, so the implementer decides it, not the configuration.
		/// </summary>
		bool IsBioProductInterface { get; }

		string PassportLogo { get; set; }
	}
}
