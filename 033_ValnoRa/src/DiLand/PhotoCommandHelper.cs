/*
 * Applies stored edit commands to image files and saves them alongside images. A command list,
 * with a crop appended, is written next to an image as "<name>.commands.xml". A later
 * PrepareImageFromCommandsFile call applies that list to the image and deletes the file. Image
 * edits run in a fixed order: commands, then crop, then rotation.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;

using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using Atalasoft.Imaging.ImageProcessing.Effects;

using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	public sealed class PhotoCommandHelper
	{
		const string CommandsFileExtension = ".commands.xml"; 

		/// <summary>
		/// The commands file is the image path with its extension replaced, so "a.jpg" pairs with
		/// "a.commands.xml". It is deleted after a successful apply, so the edits run once. Any
		/// failure is swallowed and leaves the file in place.
		/// </summary>
		public static void PrepareImageFromCommandsFile(string imagePath)
		{
			try
			{
				if (File.Exists(imagePath))
				{
					string commandsFilePath = Path.ChangeExtension(imagePath, PhotoCommandHelper.CommandsFileExtension);
					if (File.Exists(commandsFilePath))
					{
						PhotoCommandList cmds = PhotoCommandList.LoadFromFile(commandsFilePath);
						PrepareImage(imagePath, cmds, Rectangle.Empty, 0);
						CommonHelper.ForceDeleteFile(commandsFilePath);
					}
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Nothing is written when commands is null, even if a crop is set. The crop travels as the
		/// last command in the file, so it is applied after the others.
		/// </summary>
		public static void SaveCommands(string imagePath, PhotoCommandList commands, Rectangle cropRegion)
		{
			if (commands != null)
			{
				PhotoCommandList cmds = new PhotoCommandList(commands);
				if (cropRegion != Rectangle.Empty)
				{
					CropCommand cmd = new CropCommand(cropRegion);
					cmds.Add(new PhotoCommand(cmd));
				}
				if (cmds.Count > 0)
				{
					string path = Path.ChangeExtension(imagePath, PhotoCommandHelper.CommandsFileExtension);
					cmds.SaveToFile(path);
				}
			}
		}

		/// <summary>
		/// Rewrites the file as a quality-90 JPEG only when there is something to apply. A ".bak"
		/// copy is restored over the file if anything fails, and the exception is then rethrown;
		/// the backup is deleted in both cases.
		/// </summary>
		public static void PrepareImage(string path, ArrayList commands, Rectangle cropRegion, int angle)
		{
			if (File.Exists(path))
			{
				if (((commands != null) && (commands.Count > 0)) || (cropRegion != Rectangle.Empty) || (angle != 0))
				{
					string backupPath = Path.ChangeExtension(path, ".bak");
					File.Copy(path, backupPath, true);
					try
					{
						AtalaImage img = new AtalaImage(path);
						try
						{
							img = PrepareImage(img, commands, cropRegion, angle);
							img.Save(path, new JpegEncoder(90), null);
						}
						finally
						{
							img.Dispose();
							img = null;
						}
					}
					catch
					{
						CommonHelper.CollectGC();
						if (File.Exists(backupPath))
						{
							File.Copy(backupPath, path, true);
						}
						CommonHelper.ForceDeleteFile(backupPath);
						throw;
					}
					CommonHelper.ForceDeleteFile(backupPath);
				}
			}
		}

		/// <summary>
		/// Each step returns a new image that replaces img. Commands receive img's own size as the
		/// full size here.
		/// </summary>
		public static AtalaImage PrepareImage(AtalaImage img, ArrayList commands, Rectangle cropRegion, int angle)
		{
			if ((commands != null) && (commands.Count > 0))
			{
				img = ApplyCommands(img, img.Size, commands);
			}
			if (cropRegion != Rectangle.Empty)
			{
				ImageCommand cmd = new CropCommand(cropRegion);
				img = cmd.ApplyToImage(img);
			}
			if (angle != 0)
			{
				ImageCommand cmd = new RotateCommand((double)angle);
				img = cmd.ApplyToImage(img);
			}
			return img;
		}

		/// <summary>
		/// Each command works on the previous command's result. A failing command is skipped and a
		/// null result keeps the earlier image, so one bad command doesn't stop the rest.
		/// </summary>
		public static AtalaImage ApplyCommands(AtalaImage img, Size fullSize, ArrayList commands)
		{
			foreach(PhotoCommand cmd in commands)
			{
				try
				{
					// Grayscale tint commands are given a 16-bit grayscale image, converting it
					// first when needed.
					if ((cmd.ImageCommand as TintGrayscaleCommand != null)
						&& (img.PixelFormat != Atalasoft.Imaging.PixelFormat.Pixel16bppGrayscale))
					{
						img = img.GetChangedPixelFormat(Atalasoft.Imaging.PixelFormat.Pixel16bppGrayscale);
					}
					AtalaImage res = cmd.ApplyToImage(img, fullSize);
					if (res != null)
					{
						img = res;
					}
				}
				catch (Exception)
				{
				}
			}
			CommonHelper.CollectGC();
			return img;
		}
	}
}
