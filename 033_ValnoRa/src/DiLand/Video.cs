using System.Xml.Serialization;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Describes the images and sounds of a video.
	/// </summary>
	public class Video
	{
		public ImageInfo[] Images;
		public Sound[] Sounds;

		public Video(ImageInfo[] theImages, Sound[] theSounds)
		{
			Images = theImages;
			Sounds = theSounds;
		}

		/// <summary>
		/// XmlSerializer needs the parameterless constructors to read the definition file back.
		/// </summary>
		public Video()
		{}
	}

	/// <summary>
	///  "Info" is where you define all the details about the images frame by frame
	/// </summary>
	[XmlRoot("Info")]
	public class ImageInfo
	{
		/// <summary>
		/// Each field becomes an XML attribute, so these names are the attribute names in the
		/// definition file handed to the native library.
		/// </summary>
		[XmlAttribute]
		public string fileName;
		[XmlAttribute]
		public int duration;
		[XmlAttribute]
		public string transitionType;
		[XmlAttribute]
		public int transitionMode;
		[XmlAttribute]
		public int transitionDuration;

		public ImageInfo(string theFileName, int theDuration, string theTransitionType, int theTransitionMode,
			int theTransitionDuration)
		{
			fileName = theFileName;
			duration = theDuration;
			transitionType = theTransitionType;
			transitionMode = theTransitionMode;
			transitionDuration = theTransitionDuration;
		}

		public ImageInfo()
		{}
	}

	/// <summary>
	/// each Sound specifies the information of the sound frame by frame
	/// </summary>
	public class Sound
	{
		[XmlAttribute]
		public string fileName;
		[XmlAttribute]
		public int duration;
		public Sound(string theFileName, int theDuration)
		{
			fileName = theFileName;
			duration = theDuration;
		}

		public Sound()
		{}
	}
}
