/*
 * Reads an XML job whose attributes name an input image, an output path and a target size, then
 * builds a Graphics Mill pipeline that streams the image through an optional rotation, a resize
 * and an optional DPI change into the output writer. Main passes the job text to Run and writes
 * any exception to a log file beside the executable, replacing any earlier log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;

namespace ValnoRa.GraphicsMillTools
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				// args[0] is the path of the XML job file; a missing argument throws here and,
				// like any other error, is only logged.
				Run(File.ReadAllText(args[0]));
			}
			catch (Exception exc)
			{
				File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.GraphicsMillTools.log"), exc.ToString());
			}

		}

		private static void Run(string str)
		{
			XElement xElement = XElement.Parse(str);
			string input = xElement.Attribute("Input").Value;
			string output = xElement.Attribute("Output").Value;
			int width = int.Parse(xElement.Attribute("Width").Value);
			int height = int.Parse(xElement.Attribute("Height").Value);
			// Absent optional attributes fall back to quality 90, auto-rotation on, ImageFill
			// resizing and DPI 0, which leaves resolution unchanged.
			int quality = xElement.Attribute("Quality") != null ? int.Parse(xElement.Attribute("Quality").Value) : 90;
			bool isAutoRotate = xElement.Attribute("AutoRotate") != null ? bool.Parse(xElement.Attribute("AutoRotate").Value) : true;
			string resizeMode = xElement.Attribute("ResizeMode") != null ? xElement.Attribute("ResizeMode").Value : "ImageFill";
			int dpiX = xElement.Attribute("DpiX") != null ? int.Parse(xElement.Attribute("DpiX").Value) : 0;
			int dpiY = xElement.Attribute("DpiY") != null ? int.Parse(xElement.Attribute("DpiY").Value) : 0;

			Pipeline pipe = new Pipeline();
			ImageReader reader = ImageReader.Create(input);
			ExifDictionary exif = null;
			IptcDictionary iptc = null;
			AdobeResourceDictionary adobe = null;
			XmpData xmp = null;
			// Source metadata is kept or replaced by empty dictionaries, so exif, iptc and adobe
			// are never null when handed to the JPEG writer.
			exif = reader.Exif ?? new ExifDictionary();
			iptc = reader.Iptc ?? new IptcDictionary();
			adobe = reader.AdobeResources ?? new AdobeResourceDictionary();
			xmp = new XmpData();
			// EXIF tag 0x0112 (Orientation) reset to 1, top-left: the output is written upright.
			exif[4026532114L] = 1;
			if (reader.Xmp != null)
			{
				xmp.Load(reader.Xmp);
			}

			float rotateAngle = 0f;
			// Rotates when source and target orientations differ: a 4000x3000 source with Width
			// 600 and Height 800 turns 270 degrees, while a square target never rotates.
			if (isAutoRotate)
			{
				bool isLandscape = (reader.Width > reader.Height);
				if (width > height && !isLandscape)
				{
					rotateAngle = 270;
				}
				else if (width < height && isLandscape)
				{
					rotateAngle = 270;
				}
			}


			pipe.Add(reader);

			if (rotateAngle != 0f)
			{
				pipe.Add(new Rotate(rotateAngle, Aurigma.GraphicsMill.Color.FromGdiPlusColor(System.Drawing.Color.White)));
			}

			// Unknown ResizeMode text makes Enum.Parse throw, and the match is case-sensitive.
			pipe.Add(new Resize(new Size(width, height), default(ResizeInterpolationMode), (ResizeMode)Enum.Parse(typeof(ResizeMode), resizeMode)));

			if (dpiX > 0 && dpiY > 0)
			{
				pipe.Add(new ResolutionModifier(dpiX, dpiY));
			}

			ImageWriter writer = ImageWriter.Create(output);
			JpegWriter jpegWriter = writer as JpegWriter;
			// Quality and metadata are applied only for JPEG output; other writers receive
			// neither.
			if (jpegWriter != null)
			{
				jpegWriter.Setup(new JpegSettings(quality));
				jpegWriter.Exif = exif;
				jpegWriter.Iptc = iptc;
				jpegWriter.AdobeResources = adobe;
				jpegWriter.Xmp = xmp.Save();

			}

			pipe.Add(writer);
			// Elements run in the order added, and are disposed only if Run returns without
			// throwing.
			pipe.Run();
			pipe.DisposeAllElements();
		}
	}
}
