// Stand-in for the LEADTOOLS colour commands (the SDK is not to be had): per-pixel colour changes of a
// RasterImage within its region. Percent-like values run from -1000 to 1000 as in the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using DColor = System.Drawing.Color;

namespace Leadtools.ImageProcessing.Color
{

    [Flags] public enum ColorLevelCommandFlags { Master = 1, Red = 2, Green = 4, Blue = 8 }
    [Flags] public enum RemapIntensityCommandFlags { Master = 1, Red = 2, Green = 4, Blue = 8 }
    [Flags] public enum IntensityDetectCommandFlags { Master = 1, Red = 2, Green = 4, Blue = 8 }
    public enum HistogramEqualizeType { Rgb, Yuv, Gray }

    public class ColorCountCommand : RasterCommand
    {
        public int ColorCount { get; private set; }
        public override void Run(RasterImage image) { ColorCount = image.GetPixels().Select(p => p & 0xFFFFFF).Distinct().Count(); }
    }

    public class ColorLevelCommandData
    {
        public int MinimumInput { get; set; }
        public int MaximumInput { get; set; }
        public int MinimumOutput { get; set; }
        public int MaximumOutput { get; set; }
        internal double Level(int v)
        {
            double span = Math.Max(1, MaximumInput - MinimumInput);
            return MinimumOutput + (Math.Min(Math.Max(v, MinimumInput), MaximumInput) - MinimumInput) * (MaximumOutput - MinimumOutput) / span;
        }
    }

    /// <summary>Stretches each flagged channel's input range onto its output range.</summary>
    public class ColorLevelCommand : RasterCommand
    {
        private readonly ColorLevelCommandData[] _data;
        private readonly ColorLevelCommandFlags _flags;
        public ColorLevelCommand(ColorLevelCommandData masterData, ColorLevelCommandData redData, ColorLevelCommandData greenData,
            ColorLevelCommandData blueData, ColorLevelCommandFlags flags)
        {
            _data = new[] { redData, greenData, blueData };
            _flags = flags;
        }
        public override void Run(RasterImage image)
        {
            image.MapChannels((ch, v) => ((int)_flags & (2 << ch)) != 0 && _data[ch] != null ? _data[ch].Level(v) : v);
        }
    }

    /// <summary>Grey from the red, green and blue weights, in thousandths.</summary>
    public class GrayScaleExtendedCommand : RasterCommand
    {
        public GrayScaleExtendedCommand(int redFactor, int greenFactor, int blueFactor) { RedFactor = redFactor; GreenFactor = greenFactor; BlueFactor = blueFactor; }
        public int RedFactor { get; set; }
        public int GreenFactor { get; set; }
        public int BlueFactor { get; set; }
        public override void Run(RasterImage image)
        {
            image.Map(c => { int g = RasterImage.Clamp((c.R * RedFactor + c.G * GreenFactor + c.B * BlueFactor) / 1000.0); return DColor.FromArgb(c.A, g, g, g); });
        }
    }

    /// <summary>How much of one input channel goes to each output channel.</summary>
    public class BalanceColorCommandFactor
    {
        public BalanceColorCommandFactor(double toRed, double toGreen, double toBlue) { ToRed = toRed; ToGreen = toGreen; ToBlue = toBlue; }
        public double ToRed { get; set; }
        public double ToGreen { get; set; }
        public double ToBlue { get; set; }
    }

    public class BalanceColorsCommand : RasterCommand
    {
        public BalanceColorCommandFactor RedFactor { get; set; }
        public BalanceColorCommandFactor GreenFactor { get; set; }
        public BalanceColorCommandFactor BlueFactor { get; set; }
        public override void Run(RasterImage image)
        {
            image.Map(c => DColor.FromArgb(c.A,
                RasterImage.Clamp(c.R * RedFactor.ToRed + c.G * GreenFactor.ToRed + c.B * BlueFactor.ToRed),
                RasterImage.Clamp(c.R * RedFactor.ToGreen + c.G * GreenFactor.ToGreen + c.B * BlueFactor.ToGreen),
                RasterImage.Clamp(c.R * RedFactor.ToBlue + c.G * GreenFactor.ToBlue + c.B * BlueFactor.ToBlue)));
        }
    }

    /// <summary>Maps each flagged channel (Master: all three) through the 256-entry table.</summary>
    public class RemapIntensityCommand : RasterCommand
    {
        public RemapIntensityCommandFlags Flags { get; set; }
        public int[] LookupTable { get; set; }
        public override void Run(RasterImage image)
        {
            image.MapChannels((ch, v) => (Flags & (RemapIntensityCommandFlags.Master | (RemapIntensityCommandFlags)(2 << ch))) != 0 ? LookupTable[v] : v);
        }
    }

    public class PosterizeCommand : RasterCommand
    {
        public int Levels { get; set; }
        public override void Run(RasterImage image)
        {
            double step = 255.0 / Math.Max(1, Levels - 1);
            image.MapChannels((ch, v) => Math.Round(v / step) * step);
        }
    }

    /// <summary>Equalizes the histogram of each channel in each Width x Height tile.</summary>
    public class LocalHistogramEqualizeCommand : RasterCommand
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int WidthExtension { get; set; }
        public int HeightExtension { get; set; }
        public int Smooth { get; set; }
        public HistogramEqualizeType Type { get; set; }

        public override void Run(RasterImage image)
        {
            int[] p = image.GetPixels();
            int tw = Math.Max(1, Width), th = Math.Max(1, Height);
            for (int ty = 0; ty < image.Height; ty += th)
                for (int tx = 0; tx < image.Width; tx += tw)
                {
                    List<int> tile = new List<int>();
                    for (int y = ty; y < Math.Min(image.Height, ty + th); y++)
                        for (int x = tx; x < Math.Min(image.Width, tx + tw); x++)
                            tile.Add(y * image.Width + x);
                    int[][] lut = new int[3][];
                    for (int ch = 0; ch < 3; ch++)
                    {
                        int[] count = new int[256];
                        foreach (int i in tile) count[(p[i] >> (16 - 8 * ch)) & 255]++;
                        lut[ch] = new int[256];
                        for (int v = 0, sum = 0; v < 256; v++) { sum += count[v]; lut[ch][v] = sum * 255 / tile.Count; }
                    }
                    foreach (int i in tile)
                        if (image.InRegion(i))
                        {
                            DColor c = DColor.FromArgb(p[i]);
                            p[i] = DColor.FromArgb(c.A, lut[0][c.R], lut[1][c.G], lut[2][c.B]).ToArgb();
                        }
                }
            image.SetPixels(p);
        }
    }

    /// <summary>Pixels whose intensity (of the flagged channels, or all three for Master) lies within the thresholds take InColor, the others OutColor.</summary>
    public class IntensityDetectCommand : RasterCommand
    {
        public int LowThreshold { get; set; }
        public int HighThreshold { get; set; }
        public RasterColor InColor { get; set; }
        public RasterColor OutColor { get; set; }
        public IntensityDetectCommandFlags Channel { get; set; }
        public override void Run(RasterImage image)
        {
            image.Map(c =>
            {
                int[] v = { c.R, c.G, c.B };
                List<int> used = Enumerable.Range(0, 3).Where(ch => (Channel & (IntensityDetectCommandFlags)(2 << ch)) != 0).Select(ch => v[ch]).ToList();
                double intensity = Channel == IntensityDetectCommandFlags.Master || used.Count == 0 ? v.Average() : used.Average();
                return (intensity >= LowThreshold && intensity <= HighThreshold ? InColor : OutColor).ToColor();
            });
        }
    }

    /// <summary>Gamma in hundredths: 100 leaves the image as it is, more brightens it.</summary>
    public class GammaCorrectCommand : RasterCommand
    {
        public GammaCorrectCommand(int gamma) { Gamma = gamma; }
        public int Gamma { get; set; }
        public override void Run(RasterImage image) { image.MapChannels((ch, v) => 255 * Math.Pow(v / 255.0, 100.0 / Math.Max(1, Gamma))); }
    }

    /// <summary>Grey from the colour factors (thousandths), then each channel raised by its grey factor (thousandths).</summary>
    public class ConvertToColoredGrayCommand : RasterCommand
    {
        public int RedFactor { get; set; }
        public int GreenFactor { get; set; }
        public int BlueFactor { get; set; }
        public int RedGrayFactor { get; set; }
        public int GreenGrayFactor { get; set; }
        public int BlueGrayFactor { get; set; }
        public override void Run(RasterImage image)
        {
            int[] tint = { RedGrayFactor, GreenGrayFactor, BlueGrayFactor };
            image.Map(c =>
            {
                double g = (c.R * RedFactor + c.G * GreenFactor + c.B * BlueFactor) / 1000.0;
                return DColor.FromArgb(c.A, RasterImage.Clamp(g * (1000 + tint[0]) / 1000), RasterImage.Clamp(g * (1000 + tint[1]) / 1000), RasterImage.Clamp(g * (1000 + tint[2]) / 1000));
            });
        }
    }

    public class ChangeSaturationCommand : RasterCommand
    {
        public ChangeSaturationCommand(int change) { Change = change; }
        public int Change { get; set; }
        public override void Run(RasterImage image)
        {
            image.Map(c =>
            {
                double g = (c.R + c.G + c.B) / 3.0, k = 1 + Change / 1000.0;
                return DColor.FromArgb(c.A, RasterImage.Clamp(g + (c.R - g) * k), RasterImage.Clamp(g + (c.G - g) * k), RasterImage.Clamp(g + (c.B - g) * k));
            });
        }
    }

    public class ChangeIntensityCommand : RasterCommand
    {
        public ChangeIntensityCommand(int brightness) { Brightness = brightness; }
        public int Brightness { get; set; }
        public override void Run(RasterImage image) { image.MapChannels((ch, v) => v + Brightness * 255 / 1000.0); }
    }

    public class ChangeContrastCommand : RasterCommand
    {
        public ChangeContrastCommand(int contrast) { Contrast = contrast; }
        public int Contrast { get; set; }
        public override void Run(RasterImage image) { image.MapChannels((ch, v) => (v - 128) * (1 + Contrast / 1000.0) + 128); }
    }
}
