using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// This class is designed to create a video file in MPEG-1 format using a selection of images and
	/// a selection of audio
	/// </summary>
	public class VideoCreator
	{
		//enum for the available transition types accepted by CreateVideoXml
		public enum Transitions
		{
			Wipe = 0,
			Clock = 6,
			Box = 8,
			Split = 11,
			Insert = 16,
			Iris = 18,
			Spiral = 21,
			Blinds = 22,
			Checkerboard = 24,
			Fade = 26,
			Roll = 28,
			Curtain = 29
		}


		/// <summary>
		/// Creates the Xml definition file for the video
		/// </summary>
		/// <param name="filename">The name of the file that will be generated</param>
		/// <param name="mediaPath">The path to where the images and the source audio are</param>
		/// <param name="imageDuration">The duration, in seconds, for how long each images is going to be shown.
		/// = 0 if the total video will be based on the length of the audio, or = 10 for 10 seconds</param>
		public static void CreateVideoXml(string filename, string mediaPath, int imageDuration, string transition,
			int soundDuration)
		{
			// Only .jpg and .mp3 files directly in mediaPath are used, and subfolders are not
			// searched. The order is whatever Directory.GetFiles returns, which is not guaranteed
			// to be sorted.
			string[] softSorter = Directory.GetFiles(mediaPath,"*.jpg");
			string[] musicSorter = Directory.GetFiles(mediaPath, "*.mp3");

			ImageInfo[] picList = new ImageInfo[softSorter.Length];		//make arrays to hold the information
			Sound[] soundList = new Sound[musicSorter.Length];			//about the sounds and images

			// With no transition given, each image gets its own random transition, picked from the
			// enum names.
			if(transition == null || transition == string.Empty)
			{
				Random rndm = new Random();								//a random number generator
				string[] vals = Enum.GetNames(typeof(Transitions));		//array of the available transitions
				for(int i=0;i<softSorter.Length;i++)
				{
					string randomTran = vals[rndm.Next(vals.Length)]; //look up random transition
					
					// The name is parsed back to its enum value, so the XML carries both the name
					// and the number. Every image gets a transition duration of 1000.
					picList[i] = new ImageInfo(softSorter[i],imageDuration, randomTran, (int)(Transitions)Enum.Parse(typeof(Transitions), randomTran, true),1000);
				}
			}
			else
			{
				for(int i=0;i<softSorter.Length;i++)
				{
					// A name that is not in Transitions makes Enum.Parse throw. Matching ignores
					// case.
					picList[i] = new ImageInfo(softSorter[i],imageDuration, transition,
						(int)(Transitions)Enum.Parse(typeof(Transitions), transition, true),1000);
				}
			}

			
			for(int i=0;i<musicSorter.Length;i++)
			{
				// Every track gets the same soundDuration.
				soundList[i] = new Sound(musicSorter[i], soundDuration);
			}
			
			Video vid = new Video(picList, soundList);

			SerializationHelper.SerializeToXmlFile(vid, filename);
		}

		/// <summary>
		/// The method for calling the DLL that creates the video
		/// </summary>
		/// <param name="videoFileName">The file name of the video</param>
		/// <param name="definitionFileName">The file name of the Xml definition file</param>
		/// <param name="deleg">The callback method for progress display</param>
		public static void CreateVideo(string videoFileName, string definitionFileName, string mediaPath, int imageDuration, string transition,
			int soundDuration, VideoCreatorInterop.MY_PROGRESS deleg)
		{
			// Exceptions from either step are passed on to the caller, but the native result code is
			// not passed back to the caller.
			try
			{
				//Create the Xml File
				VideoCreator.CreateVideoXml(definitionFileName, mediaPath, imageDuration, transition, soundDuration);

				//convert the passed in delegate to an os defined callback method.
				VideoCreatorInterop.CreateMpegVideo(definitionFileName, videoFileName,
					DelegateGenerator.CreateDelegate(deleg, CallingConvention.Cdecl));
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Same as CreateVideo, but definition.xml and video.mpg are relative paths, so they
		/// resolve against the current working directory.
		/// </summary>
		public static void CreateVideo2(string mediaPath, int imageDuration, string transition,
			int soundDuration, VideoCreatorInterop.MY_PROGRESS deleg)
		{
			try
			{
				//Create the Xml File
				VideoCreator.CreateVideoXml("definition.xml", mediaPath, imageDuration, transition, soundDuration);

				//convert the passed in delegate to an os defined callback method.
				VideoCreatorInterop.CreateMpegVideo("definition.xml", "video.mpg",
					DelegateGenerator.CreateDelegate(deleg, CallingConvention.Cdecl));
			}
			catch(Exception)
			{
				throw;
			}
		}
	}
}
