/*
 * Reads one line of XML from standard input, whose root has a Command attribute and child
 * Parameter elements with Name and Value attributes, and runs Extract, Render or ExtractPdf with
 * those parameters. Each command takes its settings from the input dictionary by name and may add
 * results to an output dictionary. Main writes that dictionary back to standard output as one
 * unformatted line of Parameter elements. Extract writes layer metadata from a PSD file (and
 * optionally one PNG per layer), ExtractPdf rasterizes PDF pages to JPEG files, and Render fills a
 * PSD template from the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Psd;
using Aurigma.GraphicsMill.Templates;
using System.IO;
using System.Xml.Linq;
using Aurigma.GraphicsMill.Transforms;
using Path = System.IO.Path;

namespace ValnoRa.PsdProcessor
{
  public class Program
  {
    public static void Main(string[] args)
    {
      try
      {
        XElement xmlOut = new XElement("Data");
        Dictionary<string, object> ppOut = new Dictionary<string, object>();
        try
        {
          // Preset so the reply always carries an Exception parameter; an empty value means the
          // command finished without throwing.
          ppOut["Exception"] = string.Empty;
          Console.InputEncoding = Encoding.UTF8;
          string cmdIn = Console.ReadLine();
          XElement xmlIn = XElement.Parse(cmdIn);
          var ppIn = new Dictionary<string, string>();
          foreach (var node in xmlIn.Elements("Parameter"))
          {
            string name = node.Attribute("Name").Value;
            string value = node.Attribute("Value").Value;
            // A repeated parameter name keeps the last value. A Parameter without Name or Value
            // throws, and the catch below reports it.
            ppIn[name] = value;
          }
          // An unknown command matches no case and is not an error: the reply holds only the empty
          // Exception.
          switch (xmlIn.Attribute("Command").Value)
          {
            case "Extract": Extract(ppIn, ppOut); break;
            case "Render": Render(ppIn, ppOut); break;
            case "ExtractPdf": ExtractPdf(ppIn, ppOut); break;
          }
        }
        catch (Exception ex)
        {
          // Any failure while parsing or running a command is returned inside the XML reply
          // instead of ending the process.
          ppOut["Exception"] = ex.ToString();
        }
        foreach (var pair in ppOut)
        {
          // Entries with a null value are left out of the reply.
          if (pair.Value != null)
          {
            XElement param = new XElement("Parameter");
            param.SetAttributeValue("Name", pair.Key);
            param.SetAttributeValue("Value", pair.Value);
            xmlOut.Add(param);
          }
        }
        Console.WriteLine(xmlOut.ToString(SaveOptions.DisableFormatting));
      }
      catch (Exception ex)
      {
        // Only reached if building or writing the reply fails; the text written here is plain
        // text, not XML.
        Console.WriteLine(ex.ToString());
      }
    }

    static void Extract(Dictionary<string, string> ppIn, Dictionary<string, object> ppOut)
    {
      string path = ppIn["PathIn"];
      string pathOut = ppIn["PathOut"];
      // Compared with bool.TrueString ("True") case-sensitively, so "true" turns frame export off.
      bool exportFrames = ppIn["ExportFrames"] == bool.TrueString;
      XElement data = new XElement("Data");
      using (PsdReader reader = new PsdReader(path))
      {
        data.SetAttributeValue("DpiX", reader.DpiX);
        data.SetAttributeValue("DpiY", reader.DpiY);
        data.SetAttributeValue("Width", reader.Width);
        data.SetAttributeValue("Height", reader.Height);
        for (int index = 0; index < reader.Frames.Count; index++)
        {
          using (var frame = reader.Frames[index])
          {
            if (exportFrames)
            {
              using (var bitmap = frame.GetBitmap())
              {
                string name = frame.Name + ".png";
                // Frame names come from the PSD, so the PNG path is checked to stay inside the
                // output folder.
                string framePath = CombineInside(pathOut, name);
                bitmap.Save(framePath, new PngSettings());
              }
            }
            XElement xmlFrame = new XElement("Frame");
            data.Add(xmlFrame);
            xmlFrame.SetAttributeValue("X", frame.X);
            xmlFrame.SetAttributeValue("Y", frame.Y);
            xmlFrame.SetAttributeValue("Width", frame.Width);
            xmlFrame.SetAttributeValue("Height", frame.Height);
            xmlFrame.SetAttributeValue("Name", frame.Name);
            xmlFrame.SetAttributeValue("IsVisible", frame.IsVisible);
            xmlFrame.SetAttributeValue("Id", frame.Id);
            xmlFrame.SetAttributeValue("Index", frame.Index);
            xmlFrame.SetAttributeValue("IsLocked", frame.IsLocked);
            xmlFrame.SetAttributeValue("Opacity", frame.Opacity);
            xmlFrame.SetAttributeValue("Type", frame.Type);
            xmlFrame.SetAttributeValue("DpiX", frame.DpiX);
            xmlFrame.SetAttributeValue("DpiY", frame.DpiY);
          }
        }
        // The layer metadata is saved after every frame has been visited, so Data.xml lists all
        // frames even when no PNGs are written.
        data.Save(Path.Combine(pathOut, "Data.xml"));
      }
    }

    static void ExtractPdf(Dictionary<string, string> ppIn, Dictionary<string, object> ppOut)
    {
      string path = ppIn["PathIn"];
      string pathOut = ppIn["PathOut"];
      // Parsed as an integer, so a value such as "150.5" throws. The same DPI is used for both
      // axes.
      float dpi = int.Parse(ppIn["Dpi"].ToString());
      // The default of -1 means every page is rendered.
      int pageIndex = GetValue(ppIn, "PageIndex", x => int.Parse(x), -1);
      int quality = GetValue(ppIn, "Quality", x => int.Parse(x), 100);
      using (var reader = new PdfReader(path, dpi, dpi))
      {
        int start = 0;
        int count = reader.Frames.Count;
        if (pageIndex >= 0)
        {
          start = pageIndex;
          count = 1;
        }
        foreach (var i in Enumerable.Range(start, count))
        {
          using (var content = reader.Frames[i].GetContent())
          {
            // Pages are named by zero-padded index, so page 7 becomes "0007.jpg" in the output
            // folder.
            string pathResult = Path.ChangeExtension(Path.Combine(pathOut, i.ToString("0000")), ".jpg");
            using (var writer = new JpegWriter(pathResult, quality))
            using (var imageGenerator = new ImageGenerator(content, PixelFormat.Format24bppRgb, RgbColor.White))
              Pipeline.Run(imageGenerator + writer);
          }
        }
      }
    }

    private static string CombineInside(string basePath, string name)
    {
      // An empty or null base resolves to the current directory, and both paths are made absolute
      // before they are compared.
      string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
      string full = Path.GetFullPath(Path.Combine(baseFull, name));
      // The trailing separator keeps a sibling such as "C:\out2\a.png" from passing a check
      // against "C:\out".
      string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
      // The comparison ignores case.
      if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Frame name leads outside the output folder: " + name);
      return full;
    }

    static T GetValue<T>(Dictionary<string, string> pp, string key, Func<string, T> func, T defValue)
    {
      string pathIn;
      // A missing key returns the default, but a present value that func cannot parse lets its
      // exception escape.
      if (pp.TryGetValue(key, out pathIn))
        return func(pathIn);
      return defValue;
    }

    static void Render(Dictionary<string, string> ppIn, Dictionary<string, object> ppOut)
    {
      string path = ppIn["PathIn"];
      string pathOut = ppIn["PathOut"];
      string pathFonts = ppIn["PathFonts"];
      FontResolver resolver = new FontResolver("Fonts");
      resolver.AddSource(new FileSystemSource(pathFonts)); // add custom font source
      Aurigma.GraphicsMill.Templates.PsdProcessor psd = new Aurigma.GraphicsMill.Templates.PsdProcessor(resolver); // create template processor
      psd.FrameCallback = (Aurigma.GraphicsMill.Templates.PsdProcessor processor, PsdFrame frame) =>
      {
        // A smart-object layer whose name matches a parameter is replaced by the image file named
        // in that parameter's value, scaled with FillProportional.
        if (frame.Type == FrameType.SmartObject && ppIn.ContainsKey(frame.Name))
        {
          string value = ppIn[frame.Name];
          return frame.ToGraphicsContainer((ImageReader.Create(value)), ResizeMode.FillProportional);
        }
        // All other layers get the processor's default handling.
        return processor.ProcessFrame(frame);
      };
      psd.TextCallback = (Aurigma.GraphicsMill.Templates.PsdProcessor processor, PsdTextFrame textFrame, string textString) =>
      {
        Text text = processor.ProcessText(textFrame);
        // "_" is the marker that StringCallback returns for text layers with no matching
        // parameter, so those layers render empty. A parameter whose value is "_" is blanked the
        // same way.
        if (text.String == "_")
          text.String = string.Empty;
        return text;
      };
      psd.StringCallback = (Aurigma.GraphicsMill.Templates.PsdProcessor processor, PsdTextFrame textFrame) =>
        {
          var text = textFrame.GetFormattedText();
          // A text layer's content becomes the parameter named after the layer, or "_" when the
          // layer has no name or no such parameter exists.
          return textFrame.Name != null && ppIn.ContainsKey(textFrame.Name) ? ppIn[textFrame.Name] : "_";
        };
      psd.Render(path, pathOut); // render it
    }
  }
}
