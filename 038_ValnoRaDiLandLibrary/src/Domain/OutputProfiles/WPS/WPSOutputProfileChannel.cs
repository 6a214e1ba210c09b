/*
 * Defines the print channels of the wireless print server profile and how a print job finds a hot
 * folder to drop pages into. Each channel has a fixed page size and a format string. The format
 * selects its supported page combines: a single page, or a layout that places several pages on one
 * sheet. GetCombine searches the host's hot folder share, trying known printer folders in a fixed
 * order. For each printer folder it tests combine folders in order of preference. It returns the
 * first combine whose folder exists, with Directory rewritten to that folder's full path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WPS {
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class WPSOutputProfileChannel : OutputProfileChannel {
        
        public WPSOutputProfileChannel(Session session)
            : base(session) { }

        /// <summary>
        /// Minimum and maximum sizes are set equal and IsVariable is false, so each channel accepts
        /// exactly one page size.
        /// </summary>
        public WPSOutputProfileChannel(Session session, string format, double widthInMm, double heightInMm)
            : this(session) {
                this.IsVariable = false;
                this.Format = format;
                this.MinWidthInMm = widthInMm;
                this.MaxWidthInMm = widthInMm;
                this.MinHeightInMm = heightInMm;
                this.MaxHeightInMm = heightInMm;
            }
        
        public string Format {
            get { return GetPropertyValue<string>("Format"); }
            set { SetPropertyValue<string>("Format", value); }
        }

        public override bool IsDuplex {
            get { return false; }
        }

        public override bool SupportsGetReadyToPrintOutputProfileChannels {
            get { return false; }
        }

        /// <summary>
        /// Uses the cached reachability first so unavailable hosts are rejected without a network
        /// probe; otherwise the channel counts as available only if a single-page combine folder
        /// can be found.
        /// </summary>
        public override bool IsAvailable() {
            WPSOutputProfile outputProfile = (WPSOutputProfile) OutputProfile;

            if (!outputProfile.CachedCanConnectToTheHost())
                return false;

            if (GetCombine(1) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Repeats a live reachability probe even after IsAvailable's cached check, and returns
        /// null when the host, the share or any matching folder is missing.
        /// </summary>
        internal WPSPageCombine GetCombine(int count) {
            WPSOutputProfile outputProfile = (WPSOutputProfile)OutputProfile;
            
            if (!outputProfile.CanConnectToTheHost())
                return null;
                        
            DirectoryInfoEx directory = new DirectoryInfoEx(outputProfile.GetHotFolderPrintersDirectory(), false);
            if (!directory.Exists)
                return null;

            // Printer folders are tried in this order, and the first one that holds any matching
            // combine folder decides the result.
            string[] printerNames = new [] { "RX1", "DS40", "DS620", "DS80" };
            foreach (var printerName in printerNames) {
                var printerDirectory = directory.GetChildDirectory(printerName, false);
                if (!printerDirectory.Exists)
                    continue;


                var combines = GetSupportedCombines();

                // Order of preference: exactly count pages, then larger layouts from smallest up,
                // then every combine from largest down. Example for format 2x6 with count 1: no
                // exact match, then 2x2x6s (2), 4x2x6s (4), then 4x2x6s, 2x2x6s again.
                List<WPSPageCombine> supportedCombines = new List<WPSPageCombine>();
                supportedCombines.AddRange(combines.Where(x => x.Count == count));
                supportedCombines.AddRange(combines.Where(x => count < x.Count).OrderBy(x => x.Count));
                supportedCombines.AddRange(combines.OrderByDescending(x => x.Count));

                foreach (var property in supportedCombines) {
                    DirectoryInfoEx childDirectory = printerDirectory.GetChildDirectory(property.Directory, false);
                    if (childDirectory.Exists) {
                        // Overwriting Directory is harmless because GetSupportedCombines builds
                        // new objects on every call.
                        property.Directory = childDirectory.FullName;
                        return property;
                    }
                }
            }            
            
            return null;
        }

        /// <summary>
        /// Formats without a case get only a single-page combine named after the format; 2x6 is the
        /// only format with two multi-page layouts and no single-page folder.
        /// </summary>
        internal IEnumerable<WPSPageCombine> GetSupportedCombines() {
            String format = this.Format;
            switch (format) {
                case "2x6":
                    return new[] {
                        new WPSPageCombine("4x2x6s", 2436, 1844, 1, 4),
                        new WPSPageCombine("2x2x6s", 1904, 1300, 2, 1)
                    };
                case "3.5x5":
                    return new[] {
                        new WPSPageCombine("2x3.5x5s", 2176 , 1548 , 1, 2),
						new WPSPageCombine(this.Format)
					};
                case "4x6":
                    return new[] {
                        new WPSPageCombine("2x4x6s", 2498, 1844, 1, 2),
                        new WPSPageCombine(this.Format)
                    };
                case "4.5x6":
                    return new[] {
                        new WPSPageCombine("2x4.5x6s", 2808, 1386, 1, 2),
                        new WPSPageCombine(this.Format)
                    };
                case "6x8":
                    return new[] {
                        new WPSPageCombine("2x6x8s", 3702, 2448, 1, 2),
                        new WPSPageCombine(this.Format)
                    };
                case "4x8":
                    return new[] {
                        new WPSPageCombine("2x4x8s", 2502, 2448, 1, 2),
                        new WPSPageCombine(this.Format)
                    };
                case "5x8":
                    return new[] {
                        new WPSPageCombine("2x5x8s", 3102, 2448, 1, 2),
                        new WPSPageCombine(this.Format)
                    };
                default:
                    return new[] {
						new WPSPageCombine(this.Format)
					};
            }

        }
    }

    /// <summary>
    /// Describes one hot folder layout: its folder name, sheet pixel size, and the grid of pages
    /// placed on one sheet.
    /// </summary>
    internal class WPSPageCombine {
        public WPSPageCombine(string directory, int pixelWidth, int pixelHeight, int rows, int columns) {
            this.Directory = directory;
            this.PixelWidth = pixelWidth;
            this.PixelHeight = pixelHeight;
            this.Rows = rows;
            this.Columns = columns;
        }

        /// <summary>
        /// A single-page layout is 1 by 1 and leaves both pixel sizes at 0.
        /// </summary>
        public WPSPageCombine(string directory) {
            this.Directory = directory;
            this.Rows = 1;
            this.Columns = 1;
        }

        public int Columns { get; private set; }
        /// <summary>
        /// Pages per sheet; for example 2x2x6s is 2 rows by 1 column, so Count is 2.
        /// </summary>
        public int Count { get { return this.Rows * this.Columns; } }
        public string Directory { get; set; }
        public int PixelHeight { get; private set; }
        public int PixelWidth { get; private set; }
        public int Rows { get; private set; }
    }
}
