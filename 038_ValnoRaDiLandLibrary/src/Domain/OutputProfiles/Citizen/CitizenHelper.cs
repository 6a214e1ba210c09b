/*
 * Finds the printers attached to the machine and decides which paper sizes each one can produce
 * from the media it has loaded. GetPrinters asks CitizenApi for port and model pairs and drops
 * printers by firmware. When none remain it falls back to printers read from an ini file, then
 * marks devices outside CitizenPrinter.UseOnlyTheseDevices as unsupported and caps the count at
 * MaxAllowedPrinters. CreateCacheOfPrinters and DeleteCacheOfPrinters keep that list in a shared,
 * reference-counted cache, which GetPrinters and the serial-number lookups return while it is set.
 * Those three methods lock on the same type object. The media-size methods filter and rank a given
 * printer set, and fixed tables map an installed media size to the sizes and per-page layouts a
 * model can print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// Holds no instance state; everything lives in the static fields below, so every caller in the
    /// process sees the same cache, counter, limit and blocked flag.
    /// </summary>
    public static class CitizenHelper
    {
        #region Fields

        /// <summary>
        /// Written by GetPrinters on each hardware query: true when GetPrinterPortNum returns null,
        /// false when it returns a count. A call answered from the cache leaves it unchanged, so
        /// its value reflects the last real query.
        /// </summary>
        public static bool IsCspStatApiBlocked = false;

        /// <summary>
        /// The shared printer list; null means no cache is active. Only CreateCacheOfPrinters
        /// builds it and only DeleteCacheOfPrinters clears it, while GetPrinters returns it as soon
        /// as it is non-null.
        /// </summary>
        private static IList<CitizenPrinter> cacheOfPrinters = null;

        /// <summary>
        /// Counts CreateCacheOfPrinters calls not yet matched by DeleteCacheOfPrinters. Only the
        /// call that finds it at zero builds the cache, and the cache is dropped once it falls back
        /// to zero or below.
        /// </summary>
        private static int createCacheOfPrintersCalls = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Upper bound passed to Take in GetPrinters; printers past it in discovery order are
        /// dropped. With the default Int32.MaxValue nothing is cut; set to 2 with three printers
        /// found, only the first two are returned. A cache built before the value changes keeps its
        /// old length.
        /// </summary>
        public static int MaxAllowedPrinters = Int32.MaxValue;

        #endregion

        #region Methods

        /// <summary>
        /// Reference-counted, so each call must be matched by one DeleteCacheOfPrinters. Example:
        /// Create, Create, Delete leaves the counter at 1 and the list kept; a further Delete
        /// brings it to 0 and clears it. Nested users therefore share a single hardware query.
        /// </summary>
        public static void CreateCacheOfPrinters()
        {

            // Same lock object as DeleteCacheOfPrinters and GetPrinters. Monitor locks are
            // reentrant, so the GetPrinters call below takes it again on this thread without
            // blocking.
            lock (typeof(CspStatApi))
            {
                if (createCacheOfPrintersCalls == 0)
                {

                    // Must be null before calling GetPrinters, which returns any non-null cache as
                    // it is; leaving it set would store the old list again instead of querying the
                    // printers.
                    cacheOfPrinters = null;
                    // Called with the default type, so the cache holds printers of every type,
                    // already marked for UseOnlyTheseDevices and cut to MaxAllowedPrinters. If the
                    // port query fails this stores an empty list, and later calls get that empty
                    // list until the cache is released.
                    cacheOfPrinters = GetPrinters();

                    // CacheValues runs once per printer here, when the cache is built; callers
                    // that reuse the cache do not trigger it again.
                    CollectionUtils.ForEach<CitizenPrinter>(cacheOfPrinters, x => x.CacheValues());
                }

                // Incremented on every call, including those that reused the existing list, so
                // each call needs its own Delete.
                createCacheOfPrintersCalls += 1;
            }
        }


        /// <summary>
        /// Undoes one CreateCacheOfPrinters. The list stays while other holders remain; after it is
        /// set to null, GetPrinters queries the hardware again on every call.
        /// </summary>
        public static void DeleteCacheOfPrinters()
        {
            lock (typeof(CspStatApi))
            {

                createCacheOfPrintersCalls -= 1;

                // Using <= rather than == also clears the list when more releases than builds have
                // run.
                if (createCacheOfPrintersCalls <= 0)
                {
                    cacheOfPrinters = null;
                }
            }

        }

        /// <summary>
        /// Goes through GetPrinters, so it reads the cache when one is active and otherwise runs a
        /// full hardware query on each call. Matching ignores case: "ab12" and "AB12" count as the
        /// same serial number.
        /// </summary>
        public static bool ExistsSerialNumber(String serialNumber)
        {
            return GetPrinters().Any(printer => printer.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase)); 
        }

        /// <summary>
        /// Narrows initialPrinters to those that can produce mediaSize and are ready to print. The
        /// steps run in order: optional type filter, media-size support, sort by
        /// PriorityInstalledMediaSizeKey then PriorityKey, optional panorama filter, optional cut
        /// to the top model, then IsAvailable. It matches GetPrintersByMediaSize except for that
        /// final availability step. The method returns a new list and leaves the caller's
        /// collection unchanged.
        /// </summary>
        public static ICollection<CitizenPrinter> GetAvailablePrintersByMediaSize(ICollection<CitizenPrinter> initialPrinters, CitizenMediaSize mediaSize, CitizenPrinterType printerType, bool panorama, bool limitOnFirstModel = true)
        {
            // CitizenPrinterType.All skips the type filter; any other value keeps only printers of
            // exactly that type.
            if (printerType != CitizenPrinterType.All)
            {
                initialPrinters = initialPrinters.Where(x => x.PrinterType == printerType).ToList();
            }

            // OrderBy and ThenBy are stable sorts, so printers with equal keys keep their input
            // order. Lower keys rank first, and the first entry after sorting decides which model
            // survives the limitOnFirstModel step.
            List<CitizenPrinter> a = initialPrinters.Where(x => x.IsSupportedMediaSize(mediaSize))
                .OrderBy(x => x.PriorityInstalledMediaSizeKey)
                .ThenBy(x => x.PriorityKey).ToList();
            
            // Applied after sorting, so the top-ranked printer becomes the best one that also
            // supports panorama for this size, not the best overall.
            if (panorama)
                a = a.Where(x => x.SupportsPanoramaForMediaSize(mediaSize)).ToList();

            // Guards First(), which throws on an empty sequence; with no matches the empty list
            // passes straight through to the return.
            if (a.Count > 0)
            {
                // Availability is checked only after this cut, so if every printer of the top
                // model is unavailable the result is empty, even when printers of another model
                // could print.
                if (limitOnFirstModel)
                {
                    CitizenPrinter firstPrinter = a.First();
                    // Keeps every printer that shares both DeviceID and InstalledMediaSize with
                    // the top one. Example: sorted [model X with 6x8 loaded, model X with 6x4
                    // loaded, model Y with 6x8 loaded] keeps only the first, since the second
                    // differs in loaded media and the third in model.
                    a = a.Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize).ToList();
                }
            } 
            
            // Filter away printers that are unable to print
            return a.Where(x => x.IsAvailable()).ToList();

        }
        /// <summary>
        /// Returns the layout table for the printer's model. Each rule pairs the installed media
        /// with a requested size, the number of images placed on one sheet and the output size to
        /// send. Branches are tried in the order IsDS620, DeviceID DP_QW410, IsDS820, then a
        /// generic table. Each call builds a new list. The table is kept apart from
        /// GetSupportedMediaSizes, so adding a size here does not make it appear there.
        /// </summary>
        public static ICollection<MediaSizePrintRule> GetMediaSizePrintRules(CitizenPrinter printer, bool isDuplexProduct = false)
        {
            if (printer.IsDS620)
            {
                // When HalfUsedCondition is true, every rule in this branch with more than one
                // image per page is left out. Example: with CSP_6x8 installed and CSP_6x4
                // requested, the table holds a 1-image rule with output CSP_PC_REWIND and a
                // 2-image rule with output CSP_6x4x2; with the condition true only the first is
                // added.
                bool halfCutCondition = printer.HalfUsedCondition();

                List<MediaSizePrintRule> temp = new List<MediaSizePrintRule>();

                // 5x3 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3));

                // 6x4 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_6x4));  // 6x4 in a 6x4 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.VALNORA_CSP_2x6, 1, CitizenMediaSize.CSP_6x4)); // 2x6 in a 6x4 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3)); // 5x3 in a 6x4 printer

                // 5x7 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_L_REWIND)); // 5x3 with a 5x7 mediasize installed

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x5, 1, CitizenMediaSize.CSP_5x5)); // 5x5 in a 5x7 printer
                // For CSP_5x3 on CSP_5x7, CSP_6x8 or CSP_6x9 media, the single-image rule uses
                // output CSP_L_REWIND and the two-image rule, present only when not half-used,
                // uses CSP_Lx2.
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x3, 2, CitizenMediaSize.CSP_Lx2)); // 5x3 in a 5x7 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7)); // 5x7 mediasize installed

                // 6x8 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_L_REWIND)); // 5x3 in a 6x8 printer
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x3, 2, CitizenMediaSize.CSP_Lx2)); // 5x3 in a 6x8 printer

                // On CSP_6x8 media, single 6x4 and 2x6 prints share the CSP_PC_REWIND output, and
                // their two-image versions share CSP_6x4x2.
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_PC_REWIND)); // 6x4 in a 6x8 mediasize installed
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.VALNORA_CSP_2x6, 1, CitizenMediaSize.CSP_PC_REWIND)); // 2x6 in a 6x8 mediasize installed
       
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x6, 1, CitizenMediaSize.CSP_6x6)); // 6x6 in a 6x8 printer
                if (!halfCutCondition)
                {
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x4, 2, CitizenMediaSize.CSP_6x4x2)); // 6x4 in a 6x8 printer
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.VALNORA_CSP_2x6, 2, CitizenMediaSize.CSP_6x4x2));// 2x6 in a 6x8 printer
                }

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x5, 1, CitizenMediaSize.CSP_5x5)); // 5x5 in a 6x8 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7));// 5x7 in a 6x8 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_6x8)); // 6x8 mediasize installed

                // 6x9 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_L_REWIND)); // 5x3 in a 6x9 printer
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_5x3, 2, CitizenMediaSize.CSP_Lx2));// 5x3 in a 6x9 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_PC_REWIND));// 6x4 in a 6x9 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.VALNORA_CSP_2x6, 1, CitizenMediaSize.CSP_PC_REWIND));// 2x6 in a 6x9 printer
   

                if (!halfCutCondition)
                {
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4, 2, CitizenMediaSize.CSP_6x4x2));// 6x4 in a 6x9 printer
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.VALNORA_CSP_2x6, 2, CitizenMediaSize.CSP_6x4x2));// 2x6 in a 6x9 printer
                }

                // CSP_6x4P5 appears only with CSP_6x9 installed in this branch, with its own
                // rewind and two-image outputs.
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4P5, 1, CitizenMediaSize.CSP_6x4P5_REWIND)); // 6x4.5 in a 6x9 printer
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4P5, 2, CitizenMediaSize.CSP_6x4P5x2)); // 6x4.5 in a 6x9 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_5x5, 1, CitizenMediaSize.CSP_5x5)); // 5x5 in a 6x9 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7)); // 5x7 in a 6x9 printer

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x6, 1, CitizenMediaSize.CSP_6x6)); // 6x6 in a 6x9 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_6x8)); // 6x8 in a 6x9 printer
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x9, 1, CitizenMediaSize.CSP_6x9)); // 6x9 in a 6x9 printer

                return temp;


            }
            else if (printer.DeviceID == CitizenDeviceIDs.DP_QW410)
            {
                // Fixed list with no HalfUsedCondition check, so multi-image rules are always
                // present for this model. Several requested sizes map to a different output:
                // CSP_5x3 and CSP_6x4 on CSP_4x6 media both produce CSP_4x6. Two rules share
                // installed CSP_4x8 and required CSP_4x4, differing only in image count.
                return new List<MediaSizePrintRule>()
                {
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x6, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_4x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x6, CitizenMediaSize.VALNORA_CSP_2x4, 1, CitizenMediaSize.CSP_4x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x6, CitizenMediaSize.CSP_4x4, 1, CitizenMediaSize.CSP_4x4),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x6, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_4x6),

                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.VALNORA_CSP_2x4P5, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_4P5x4P5, 1, CitizenMediaSize.CSP_4P5x4P5),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_4P5x6, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_6x4P5, 1, CitizenMediaSize.CSP_4P5x6),
                    
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_4x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.VALNORA_CSP_2x4, 1, CitizenMediaSize.CSP_4x8),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_4x4, 1, CitizenMediaSize.CSP_4x4),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_4x4, 2, CitizenMediaSize.CSP_4x4), 
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_4x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_4x8),
                    
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_4x4, 1, CitizenMediaSize.CSP_4x4),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_4x6, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.VALNORA_CSP_2x4P5, 1, CitizenMediaSize.CSP_4P5x8),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_4P5x4P5, 1, CitizenMediaSize.CSP_4P5x4P5),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_4P5x6, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_6x4P5, 1, CitizenMediaSize.CSP_4P5x6),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_4P5x8, 1, CitizenMediaSize.CSP_4P5x8),
                    new MediaSizePrintRule(CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_4P5x8)
                };
            }

            else if (printer.IsDS820) 
            {

                // Same half-used rule as the IsDS620 branch: when it is true, only single-image
                // entries remain. With CSP_8x12 installed and CSP_8x4 requested, up to three rules
                // exist, with 1, 2 and 3 images and outputs CSP_8x4_REWIND, CSP_8x4x2 and
                // CSP_8x4x3.
                bool halfCutCondition = printer.HalfUsedCondition();

                List<MediaSizePrintRule> temp = new List<MediaSizePrintRule>();
                
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_8x4_REWIND));
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x4, 2, CitizenMediaSize.CSP_8x4x2));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_8x5_REWIND));
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_5x7, 2, CitizenMediaSize.CSP_8x5x2));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x5, 1, CitizenMediaSize.CSP_8x5_REWIND));
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x5, 2, CitizenMediaSize.CSP_8x5x2));

                // On CSP_8x10 media, a CSP_6x8 request and a CSP_8x6 request map to the same
                // CSP_8x6 output.
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_8x6));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x6, 1, CitizenMediaSize.CSP_8x6));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x7, 1, CitizenMediaSize.CSP_8x7));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x8, 1, CitizenMediaSize.CSP_8x8));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x9, 1, CitizenMediaSize.CSP_8x9));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x10, 1, CitizenMediaSize.CSP_8x10));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_8x4_REWIND));
                if (!halfCutCondition)
                {
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 2, CitizenMediaSize.CSP_8x4x2));
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 3, CitizenMediaSize.CSP_8x4x3));
                }

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_8x5_REWIND));
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_5x7, 2, CitizenMediaSize.CSP_8x5x2));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x5, 1, CitizenMediaSize.CSP_8x5_REWIND));
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x5, 2, CitizenMediaSize.CSP_8x5x2));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_8x6_REWIND));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x6, 1, CitizenMediaSize.CSP_8x6_REWIND));
                if (!halfCutCondition)
                {
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_6x8, 2, CitizenMediaSize.CSP_8x6x2));
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x6, 2, CitizenMediaSize.CSP_8x6x2));
                }
                
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x7, 1, CitizenMediaSize.CSP_8x7));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x8, 1, CitizenMediaSize.CSP_8x8));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x9, 1, CitizenMediaSize.CSP_8x9));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x10, 1, CitizenMediaSize.CSP_8x10));
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x12, 1, CitizenMediaSize.CSP_8x12));

                // CSP_A4 media has its own rule group; none of the 8-inch requested sizes are
                // listed under it in this branch.
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4, 1, CitizenMediaSize.CSP_A4));

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A5, 1, CitizenMediaSize.CSP_A5_REWIND)); // A5 size rewind
                                                  
                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A5, 2, CitizenMediaSize.CSP_A5x2));  // 2 prints of A5 size
                                                  
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4x5, 1, CitizenMediaSize.CSP_A4x5_REWIND)); // A4x5 rewind

                if (!halfCutCondition)
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4x5, 2, CitizenMediaSize.CSP_A4x5x2));  // 2 prints of A4x5

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4x6, 1, CitizenMediaSize.CSP_A4x6)); // 1 print of A4x6
                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4x8, 1, CitizenMediaSize.CSP_A4x8)); // 1 print of A4x8

                temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A4x10, 1, CitizenMediaSize.CSP_A4x10)); // 1 print of A4

                return temp;
       
            }
            else
            {


                // Used for every printer not matched above. Unlike the IsDS620 and IsDS820
                // branches it has no half-used check, and its single-image rules name plain
                // outputs such as CSP_6x4 and CSP_8x4 rather than _REWIND ones.
                List<MediaSizePrintRule> temp = new List<MediaSizePrintRule>()
                    {                    
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3),

                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_6x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.VALNORA_CSP_2x6, 1, CitizenMediaSize.CSP_6x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3),
                                                    
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x3, 2, CitizenMediaSize.CSP_Lx2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x5, 1, CitizenMediaSize.CSP_5x5),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7),
                                                    
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_6x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x4, 2, CitizenMediaSize.CSP_6x4x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x6, 1, CitizenMediaSize.CSP_6x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x5, 1, CitizenMediaSize.CSP_5x5),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_6x8),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7),
                                                    
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4, 1, CitizenMediaSize.CSP_6x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x4, 2, CitizenMediaSize.CSP_6x4x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x6, 1, CitizenMediaSize.CSP_6x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_5x7, 1, CitizenMediaSize.CSP_5x7),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_6x8),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_6x9, 1, CitizenMediaSize.CSP_6x9),
                                                    
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_8x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x4, 2, CitizenMediaSize.CSP_8x4x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x5, 1, CitizenMediaSize.CSP_8x5),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x5, 2, CitizenMediaSize.CSP_8x5x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_8x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x6, 1, CitizenMediaSize.CSP_8x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x8, 1, CitizenMediaSize.CSP_8x8),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x10, 1, CitizenMediaSize.CSP_8x10),

                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 1, CitizenMediaSize.CSP_8x4),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 2, CitizenMediaSize.CSP_8x4x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x4, 3, CitizenMediaSize.CSP_8x4x3),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x5, 1, CitizenMediaSize.CSP_8x5),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x5, 2, CitizenMediaSize.CSP_8x5x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_6x8, 1, CitizenMediaSize.CSP_8x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_6x8, 2, CitizenMediaSize.CSP_8x6x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x6, 1, CitizenMediaSize.CSP_8x6),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x6, 2, CitizenMediaSize.CSP_8x6x2),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x8, 1, CitizenMediaSize.CSP_8x8),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x10, 1, CitizenMediaSize.CSP_8x10),
                                                    new MediaSizePrintRule(CitizenMediaSize.CSP_8x12, CitizenMediaSize.CSP_8x12, 1, CitizenMediaSize.CSP_8x12)
                        
                                                };

                // Only CitizenDeviceIDs.CY adds rules for CSP_5x3 on CSP_6x8 media. They are
                // appended last, so they follow the shared entries in list order.
                if (printer.DeviceID == CitizenDeviceIDs.CY)
                {
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x3, 1, CitizenMediaSize.CSP_5x3));
                    temp.Add(new MediaSizePrintRule(CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_5x3, 2, CitizenMediaSize.CSP_Lx2));
                }

                return temp;
            }
        }
        /// <summary>
        /// Case-insensitive lookup through GetPrinters, using the cache when one is active. Returns
        /// the first match in GetPrinters order, or the default value of CitizenPrinter when no
        /// serial number matches.
        /// </summary>
        public static CitizenPrinter GetPrinterBySerialNumber(string serialNumber)
        {
            return GetPrinters().FirstOrDefault(x => x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));
        }
        
        /// <summary>
        /// Queries the attached printers, builds one CitizenPrinter per kept port and model pair,
        /// and returns them filtered by type and capped at MaxAllowedPrinters. The whole query runs
        /// under the shared lock, so it never overlaps a cache build or release. Without an active
        /// cache every call talks to the hardware and constructs new CitizenPrinter objects.
        /// </summary>
        public static IList<CitizenPrinter> GetPrinters(CitizenPrinterType type = CitizenPrinterType.All)
        {
            lock (typeof(CspStatApi))
            {
                // While a cache is active this list is returned at once with no hardware query.
                // Callers then hold the shared list itself, so changing it changes what every
                // other caller sees.
                if (cacheOfPrinters != null)
                    return cacheOfPrinters;


                // Start communicating with physical printers connected to computer

                CitizenApi citizenApi = new CitizenApi();
                // Output buffer for GetPrinterPortNum. The loop below reads it in pairs, port
                // number then model value, so its 24 entries hold up to twelve pairs.
                var portCount = new int[24];

                // A null result is the failure case; otherwise its value is used as the number of
                // pairs to read.
                var portNum = citizenApi.GetPrinterPortNum(portCount, portCount.Length);

                // upon error return no printers
                if (portNum == null)
                {
                    IsCspStatApiBlocked = true; // cspstat api not working
                    // Returns before the ini fallback, so virtual printers are not loaded when the
                    // query fails.
                    return new List<CitizenPrinter>();
                }

                IsCspStatApiBlocked = false; // cspstat api working

                // The null case has already returned, so this only unwraps the count.
                int numberOfPrinters = portNum.GetValueOrDefault();

                List<CitizenPrinter> temp = new List<CitizenPrinter>(numberOfPrinters);

                // Create wrapper class for printers found
  
                for (int index = 0; index < numberOfPrinters; index++)
                {
                    // The pair for index i sits at entries 2i and 2i+1; for the third printer
                    // (index 2) that is entries 4 and 5.
                    var portNumber = portCount[index * 2];
                    // The firmware check that follows uses the loop index, and the same index goes
                    // into the CitizenPrinter. A printer's index therefore keeps its position in
                    // the API's list even when earlier printers were skipped.
                    var printerModel = portCount[index * 2 + 1];

                    // filter if this is a DD-470 with CP-3800 firmware

                    if (!citizenApi.GetFirmwVersion(index).StartsWith("CP3800"))
                        temp.Add(new CitizenPrinter(index, portNumber, printerModel));

                }

                // see if we have any virtual printers, which means the ini file exists

                if (temp.Count == 0)
                {
                    // Reached when no physical printer was kept, including the case where the
                    // firmware check dropped every one. The file is looked up in the application's
                    // base directory, not the working directory.
                    string virtualPrinterIniFile =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualCitizen.ini");

                    if (File.Exists(virtualPrinterIniFile))
                    {
                        IniReader ini = new IniReader(virtualPrinterIniFile);

                        // Virtual printers get index values counting up from 100, one per section
                        // in file order, so the first section gets 100 and the third gets 102.
                        int number = 100;
                            
                        foreach (var section in ini.GetSectionNames())
                        {

                            // Missing keys default to DeviceID CY, MediaSize CSP_6x8 and Prints 1.
                            // Enum.Parse is case-sensitive and throws on a name the enum does not
                            // define, which ends the whole GetPrinters call with an exception.
                            CitizenDeviceIDs deviceID = (CitizenDeviceIDs)Enum.Parse(typeof(CitizenDeviceIDs), ini.ReadString(section, "DeviceID", "CY"));
                            CitizenMediaSize mediaSize = (CitizenMediaSize)Enum.Parse(typeof(CitizenMediaSize), ini.ReadString(section, "MediaSize", "CSP_6x8"));
                            int prints = ini.ReadInteger(section, "Prints", 1);
                            
                            // The section name is passed as the fourth constructor argument,
                            // alongside the parsed device, media and print count.
                            temp.Add(new CitizenPrinter(number++, deviceID, mediaSize, section, prints));
                        }
                    }
                
                }

                // Printers collected here stay in the returned list; they are only marked
                // unsupported.
                var dissallowedPrinters = new List<CitizenPrinter>();

                // Validate what printers can be used in the publish server

                if (CitizenPrinter.UseOnlyTheseDevices.Count > 0)
                {
                    // An empty UseOnlyTheseDevices means no restriction, and nothing is marked.
                    // Otherwise every printer whose DeviceID is not listed is collected, physical
                    // and virtual alike.
                    dissallowedPrinters.AddRange(temp.Where(x => !CitizenPrinter.UseOnlyTheseDevices.Contains(x.DeviceID)));
                }

                // Only sets IsSupported to false; printers not collected keep whatever value their
                // constructor gave them.
                dissallowedPrinters.ForEach(x => x.IsSupported = false);

                // The cap is applied after the type filter, so MaxAllowedPrinters counts only
                // printers of the requested type.
                if (type == CitizenPrinterType.All)
                    return temp.Take(MaxAllowedPrinters).ToList();
                else
                    return temp.Where(x => x.PrinterType == type).Take(MaxAllowedPrinters).ToList();
            }
        }


        /// <summary>
        /// Same ranking and model cut as GetAvailablePrintersByMediaSize, but without the
        /// IsAvailable step, so printers that cannot print right now are kept. When
        /// limitOnFirstModel is true, printers of any other model are still dropped.
        /// </summary>
        public static ICollection<CitizenPrinter> GetPrintersByMediaSize(ICollection<CitizenPrinter> initialPrinters, CitizenMediaSize mediaSize, CitizenPrinterType printerType, bool panorama, bool limitOnFirstModel = true)
        {
            if (printerType != CitizenPrinterType.All)
            {
                initialPrinters = initialPrinters.Where(x => x.PrinterType == printerType).ToList();
            }

            List<CitizenPrinter> a = initialPrinters.Where(x => x.IsSupportedMediaSize(mediaSize))
                .OrderBy(x => x.PriorityInstalledMediaSizeKey)
                .ThenBy(x => x.PriorityKey).ToList();

            if (panorama)
                a = a.Where(x => x.SupportsPanoramaForMediaSize(mediaSize)).ToList();
            
            if (a.Count > 0)
            {
                if (limitOnFirstModel)
                {
                    CitizenPrinter firstPrinter = a.First();
                    a = a.Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize).ToList();
                }
            }

            return a.ToList();
        }
        /// <summary>
        /// Serial numbers of the printers from GetPrinters, sorted with the default string
        /// comparer. That comparer is culture-aware and does not ignore case the way the serial
        /// lookups above do.
        /// </summary>
        public static ICollection<string> GetPrinterSerialNumbers()
        {
            return GetPrinters().Select(x => x.SerialNumber).OrderBy(x => x).ToList();
        }
        /// <summary>
        /// Returns a new set of the sizes the printer can produce from installedMediaSize. Branches
        /// are tried in the order DeviceID DP_QW410, IsDS620, IsDS820, DeviceID CY, then a generic
        /// table, and the first match decides. An installed size that table does not list gives an
        /// empty set rather than falling through to the next table.
        /// </summary>
        public static ICollection<CitizenMediaSize> GetSupportedMediaSizes(CitizenPrinter printer, CitizenMediaSize installedMediaSize)
        {
         
            if (printer.DeviceID == CitizenDeviceIDs.DP_QW410)
            {
                switch (installedMediaSize)
                {
                    case CitizenMediaSize.CSP_4x6:
                        return new HashSet<CitizenMediaSize> {CitizenMediaSize.CSP_5x3, CitizenMediaSize.VALNORA_CSP_2x4, CitizenMediaSize.CSP_4x4, CitizenMediaSize.CSP_6x4};
                    case CitizenMediaSize.CSP_4x8:
                        return new HashSet<CitizenMediaSize> { CitizenMediaSize.CSP_5x3, CitizenMediaSize.VALNORA_CSP_2x4, CitizenMediaSize.CSP_4x4, CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_8x4 };
                    case CitizenMediaSize.CSP_4P5x6:
                        return new HashSet<CitizenMediaSize> { CitizenMediaSize.CSP_5x3, CitizenMediaSize.VALNORA_CSP_2x4P5, CitizenMediaSize.CSP_4P5x4P5, CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_6x4P5};
                    case CitizenMediaSize.CSP_4P5x8:
                        // CSP_4P5x8 is the only media in this branch whose set also contains
                        // CSP_4x6 and CSP_4P5x8.
                        return new HashSet<CitizenMediaSize> { CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_4x6, CitizenMediaSize.CSP_6x4, CitizenMediaSize.VALNORA_CSP_2x4P5, CitizenMediaSize.CSP_4P5x4P5, CitizenMediaSize.CSP_4P5x6, CitizenMediaSize.CSP_6x4P5, CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_8x4 };
                    default:
                        return new HashSet<CitizenMediaSize>();
                }
            }

            if (printer.IsDS620)
            {
                switch (installedMediaSize)
                {
                    case CitizenMediaSize.CSP_5x3:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3 };
                    case CitizenMediaSize.CSP_6x4:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.VALNORA_CSP_2x6, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_6x4 };
                    case CitizenMediaSize.CSP_5x7:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x5, CitizenMediaSize.CSP_5x7 };
                    case CitizenMediaSize.CSP_6x8:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.VALNORA_CSP_2x6, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x5, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x6, CitizenMediaSize.CSP_6x8 };
                    case CitizenMediaSize.CSP_6x9:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.VALNORA_CSP_2x6, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x5, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_6x4P5, CitizenMediaSize.CSP_6x6, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x9 };
                    default:
                        return new HashSet<CitizenMediaSize>();
                }
            }
            if (printer.IsDS820)
            {
                switch (installedMediaSize)
                {
                    case CitizenMediaSize.CSP_8x10:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_8x4, CitizenMediaSize.CSP_8x5, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_8x6, CitizenMediaSize.CSP_8x7, CitizenMediaSize.CSP_8x8, CitizenMediaSize.CSP_8x9, CitizenMediaSize.CSP_8x10 };
                    // The CSP_8x12 set holds every size of the CSP_8x10 set plus CSP_8x12 itself.
                    case CitizenMediaSize.CSP_8x12:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_8x4, CitizenMediaSize.CSP_8x5, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_8x6, CitizenMediaSize.CSP_8x7, CitizenMediaSize.CSP_8x8, CitizenMediaSize.CSP_8x9, CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x12 };
                    case CitizenMediaSize.CSP_A4:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_A4, CitizenMediaSize.CSP_A5, CitizenMediaSize.CSP_A4x5, CitizenMediaSize.CSP_A4x6, CitizenMediaSize.CSP_A4x8, CitizenMediaSize.CSP_A4x10 };
                    default:
                        return new HashSet<CitizenMediaSize>();
                }
            }
            // This branch has no CSP_6x9, CSP_8x10 or CSP_8x12 case, so those installed sizes
            // return an empty set. For example, CSP_6x9 installed gives no sizes here, while the
            // generic table below lists four.
            if (printer.DeviceID == CitizenDeviceIDs.CY)
            {
                switch (installedMediaSize)
                {
                    case CitizenMediaSize.CSP_5x3:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3 };
                    case CitizenMediaSize.CSP_6x4:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.VALNORA_CSP_2x6, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_6x4 };
                    case CitizenMediaSize.CSP_5x7:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x5, CitizenMediaSize.CSP_5x7 };
                    case CitizenMediaSize.CSP_6x8:
                        return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x5, CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_6x6, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x8 };
                    default:
                        return new HashSet<CitizenMediaSize>();
                }
            }
            // Reached only by printers that none of the checks above matched.
            switch (installedMediaSize)
            {
                case CitizenMediaSize.CSP_5x3:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3 };
                case CitizenMediaSize.CSP_6x4:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.VALNORA_CSP_2x6, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_6x4 };
                case CitizenMediaSize.CSP_5x7:
                    // For CSP_5x7 media this table leaves out CSP_5x5, which the IsDS620 and CY
                    // tables include.
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x7 };
                case CitizenMediaSize.CSP_6x8:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x8 };
                case CitizenMediaSize.CSP_6x9:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x9 };
                case CitizenMediaSize.CSP_8x10:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_8x4, CitizenMediaSize.CSP_8x5, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_8x6, CitizenMediaSize.CSP_8x8, CitizenMediaSize.CSP_8x10 };
                case CitizenMediaSize.CSP_8x12:
                    return new HashSet<CitizenMediaSize>() { CitizenMediaSize.CSP_8x4, CitizenMediaSize.CSP_8x5, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_8x6, CitizenMediaSize.CSP_8x8, CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x12 };
                default:
                    return new HashSet<CitizenMediaSize>();
            }


        }

        #endregion

        #region Classes
        /// <summary>
        /// One entry of a model's layout table: with InstalledMediaSize loaded and
        /// RequiredMediaSize requested, NumberOfImagesPerPage images go on one sheet that is sent
        /// as OutputMediaSize.
        /// </summary>
        public class MediaSizePrintRule
        {

            #region Constructors

            /// <summary>
            /// The argument order is installed, required, count, output. Three of them share the
            /// CitizenMediaSize type, so swapping installed and required compiles without error;
            /// keep this order when adding table rows.
            /// </summary>
            public MediaSizePrintRule(CitizenMediaSize installedMediaSize, CitizenMediaSize requiredMediaSize, int numberOfImagesPerPage, CitizenMediaSize outputMediaSize)
            {
                this.InstalledMediaSize = installedMediaSize;
                this.RequiredMediaSize = requiredMediaSize;
                this.OutputMediaSize = outputMediaSize;
                this.NumberOfImagesPerPage = numberOfImagesPerPage;
            }

            #endregion Constructors

            #region Properties

            public CitizenMediaSize InstalledMediaSize { get; set; }

            /// <summary>
            /// Every rule in the tables above uses 1, 2 or 3.
            /// </summary>
            public int NumberOfImagesPerPage { get; set; }

            public CitizenMediaSize OutputMediaSize { get; set; }

            public CitizenMediaSize RequiredMediaSize { get; set; }

            #endregion Properties
        }


        #endregion

    }
}
