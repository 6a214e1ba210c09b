namespace ValnoRa.DiLand
{
	using System;

	/// <summary>
	/// Photo event arguments.
	/// </summary>
	public class PhotoEventArgs : EventArgs
	{
		private Photo photo;

		/// <summary>
		/// Creates new instance of <see cref="PhotoEventArgs"/> class.
		/// </summary>
		/// <param name="photo">Photo instance.</param>
		public PhotoEventArgs(Photo photo)
		{
			// The photo is stored as given, and a null value is passed on to handlers unchanged.
			this.photo = photo;
		}

		/// <summary>
		/// Gets photo.
		/// </summary>
		public Photo Photo
		{
			get
			{
				return photo;
			}
		}
	}
}
