/*
 * Defines an Epson SureLab printer channel, persisted through XPO in its parent class's table,
 * that describes one paper size and decides whether order lines can print on it. Size limits live
 * in the inherited millimetre fields, while color profiles, quality and padding are kept as custom
 * property values. Printing checks read the shared EpsonSureLabPrinterStatus singleton under its
 * SyncObject lock. They compare the front and back magazine width and paper type against this
 * channel through CanPrintWithThisPaperWidth. A default product is generated the first time a new
 * channel is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using System.Collections;
using System.Drawing.Imaging;
using DevExpress.Xpo.DB;
using System.Windows;
using ValnoRa.Base.IO;
using System.Printing;
using ValnoRa.Base.Utils;
using iTextSharp.text;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class EpsonSureLabOutputProfileChannel : OutputProfileChannel
    {
        public EpsonSureLabOutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Used by both factory methods; height min and max are always passed equal, and only
        /// variable channels get a real width range.
        /// </summary>
        public EpsonSureLabOutputProfileChannel(Session session, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
            : base(session)
        {
            IsVariable = isVariable;
            MinHeightInMm = minHeightInMm;
            MaxHeightInMm = maxHeightInMm;
            MinWidthInMm = minWidthInMm;
            MaxWidthInMm = maxWidthInMm;
        }

        /// <summary>
        /// Stands for both axes at once: reading returns DpiX alone, so a channel whose DpiX and
        /// DpiY differ reports the horizontal value.
        /// </summary>
        [DomainField("Dpi", DomainFieldType.Integer)]
        [NonPersistent]
        public int Dpi
        {
            get { return DpiX; }
            set
            {
                DpiX = value;
                DpiY = value;
            }
        }

        [NonPersistent]
        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_GlossyPaperColorProfile", DomainFieldType.ColorProfile)]
        public string GlossyPaperColorProfile
        {
            // Returns null until a profile is assigned, and GetColorProfile passes that null
            // through unchanged.
            get { return GetCustomPropertyValue<string>("GlossyPaperColorProfile", null); }
            set { SetCustomPropertyValue("GlossyPaperColorProfile", value); }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_OutputProfiles_EpsonSureLab_HighQuality", DomainFieldType.Boolean)]
        public bool HighQuality
        {
            get { return GetCustomPropertyValue<bool>("HighQuality", false); }
            set { SetCustomPropertyValue("HighQuality", value); }
        }

        [NonPersistent]
        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_LusterPaperColorProfile", DomainFieldType.ColorProfile)]
        public string LusterPaperColorProfile
        {
            get { return GetCustomPropertyValue<string>("LusterPaperColorProfile", null); }
            set { SetCustomPropertyValue("LusterPaperColorProfile", value); }
        }

        [NonPersistent]
        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_MattePaperColorProfile", DomainFieldType.ColorProfile)]
        public string MattePaperColorProfile
        {
            get { return GetCustomPropertyValue<string>("MattePaperColorProfile", null); }
            set { SetCustomPropertyValue("MattePaperColorProfile", value); }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_EpsonSureLab_PaperWidth1", DomainFieldType.EpsonSureControllerPaperWidth)]
        public int PaperWidth1
        {
            // The roll width is kept in the height fields, so this reads MinHeightInMm rounded by
            // Convert.ToInt32, which rounds halves to even (152.5 gives 152).
            get { return Convert.ToInt32(MinHeightInMm); }
            set
            {
                MinHeightInMm = value;
                MaxHeightInMm = value;

                // Raises change notifications for the millimetre and inch variants so anything
                // bound to the height fields sees the new width.
                OnPropertyChanged("MinHeightInMm");
                OnPropertyChanged("MinHeightInInches");
                OnPropertyChanged("MaxHeightInMm");
                OnPropertyChanged("MaxHeightInInches");
            }
        }

        [DomainField("#PaperWidth2", DomainFieldType.Integer)]
        [NonPersistent]
        public int PaperWidth2
        {
            // Derived only, and writes to the setter are ignored. For example, a fixed channel
            // with MinWidthInMm 203 returns 203 if GetPaperWidths lists 203, otherwise -1.
            get
            {
                // Variable channels have no single second width, so they report the -1 sentinel.
                if (IsVariable)
                {
                    return -1;
                }

                List<int> widths = EpsonSureLabOutputProfile.GetPaperWidths();
                int paperWidth = Convert.ToInt32(MinWidthInMm);

                if (widths.Contains(paperWidth))
                {
                    return paperWidth;
                }

                return -1;
            }
            set
            {                
            }
        }

        [NonPersistent]
        [Exportable]
        public double SafePagePadding
        {
            // Stored in the px unit used by MeasureUtils, not millimetres, and defaults to 0.
            get { return GetCustomPropertyValue<double>("SafePagePadding", 0); }
            set { SetCustomPropertyValue("SafePagePadding", value); }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_EpsonSureLab_SafePagePaddingInMm", DomainFieldType.Double)]
        public double SafePagePaddingInMm
        {
            // Millimetre view over SafePagePadding that converts in both directions, so only the
            // px value is stored.
            get { return MeasureUtils.ConvertPxToMm(SafePagePadding); }
            set { SafePagePadding = MeasureUtils.ConvertMmToPx(value); }
        }

        public static EpsonSureLabOutputProfileChannel CreateFixedChannel(Session session, double heightInMm, double widthInMm)
        {
            return new EpsonSureLabOutputProfileChannel(session, false, heightInMm, heightInMm, widthInMm, widthInMm);
        }

        /// <summary>
        /// Height is fixed while the width may range between the given bounds.
        /// </summary>
        public static EpsonSureLabOutputProfileChannel CreateVariableChannel(Session session, double heightInMm, double minWidthInMm, double maxWidthInMm, int paperWidth)
        {
            return new EpsonSureLabOutputProfileChannel(session, true, heightInMm, heightInMm, minWidthInMm, maxWidthInMm);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Writes an explicit zero padding for every newly constructed channel.
            SafePagePadding = 0;
        }

        public override bool CanPrint(OrderLine orderLine)
        {
            // The lock spans both the status flag and the magazine check; VerifyPaperWidthAndType
            // locks the same object again, which is allowed because C# locks are reentrant on the
            // same thread.
            lock (EpsonSureLabPrinterStatus.Instance.SyncObject)
            {
                if (EpsonSureLabPrinterStatus.Instance.CanPrint && VerifyPaperWidthAndType(orderLine))
                {
                    return true;
                }                
            }

            return false;
        }

        public override bool CanPrintWithThisPaperWidth(int paperWidthInMm)
        {
            // An exact match on either width always succeeds, whatever the flexible mode.
            if (PaperWidth1 == paperWidthInMm || PaperWidth2 == paperWidthInMm)
            {
                return true;
            }

            FlexibleProductsMode mode = GetEpsonSureLabOutputProfile().FlexibleProductsMode;

            // In white-border modes, wider paper is also accepted. For example, with PaperWidth1
            // 152 and paper 203 the result is true. The PaperWidth2 > 0 guard keeps the -1
            // sentinel from matching every width.
            if ((mode == FlexibleProductsMode.SingleWhiteBorder || mode == FlexibleProductsMode.DoubleWhiteBorder)
                && (paperWidthInMm > PaperWidth1 || (paperWidthInMm > PaperWidth2 && PaperWidth2 > 0)))
            {
                return true;
            }

            return false;
        }

        public override string GetColorProfile(OrderLine orderLine)
        {
            // Paper types other than these three fall through to null.
            switch (orderLine.PaperType)
            {
                case PaperType.Glossy:
                    return GlossyPaperColorProfile;
                case PaperType.Matte:
                    return MattePaperColorProfile;
                case PaperType.Luster:
                    return LusterPaperColorProfile;
            }

            return null;
        }

        /// <summary>
        /// Casts the owning profile, so it throws InvalidCastException if the channel belongs to
        /// another profile type.
        /// </summary>
        public EpsonSureLabOutputProfile GetEpsonSureLabOutputProfile()
        {
            return (EpsonSureLabOutputProfile)OutputProfile;
        }

        public override string GetFields()
        {
            string fields = "Name+IsVariable,";

            // Variable channels expose the min/max width range, and fixed channels expose a single
            // WidthInMm. The remaining fields are the same for both.
            if (IsVariable)
            {
                return fields + "PaperWidth1+MinWidthInMm+MaxWidthInMm,SafePagePaddingInMm+HighQuality,GlossyPaperColorProfile,MattePaperColorProfile,LusterPaperColorProfile";
            }
            else
            {
                return fields + "PaperWidth1+WidthInMm,SafePagePaddingInMm+HighQuality,GlossyPaperColorProfile,MattePaperColorProfile,LusterPaperColorProfile";
            }
        }

        public override ICollection<PaperType> GetPaperTypes()
        {
            return new List<PaperType>() { PaperType.Glossy, PaperType.Matte, PaperType.Luster };
        }

        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            EpsonSureLabOutputProfile outputProfile = (EpsonSureLabOutputProfile)OutputProfile;

            // Yields exactly one channel regardless of the print count or paper type, passing the
            // printer name in two positions.
            yield return new ReadyToPrintOutputProfileChannel(outputProfile.PrinterName, this, outputProfile.PrinterName, string.Empty, true);
        }

        public override Thickness GetSafePagePaddingInPixel(int pixelWidth, int pixelHeight)
        {
            double safePadding = SafePagePadding;

            // Padding is converted per axis using that axis's DPI.
            if (safePadding > 0)
            {
                int topBottom = Convert.ToInt32(MeasureUtils.ConvertPxToPixel(safePadding, GetDpiY()));
                int leftRight = Convert.ToInt32(MeasureUtils.ConvertPxToPixel(safePadding, GetDpiX()));

                // If either axis rounds to zero pixels, no padding is applied at all rather than
                // padding on one axis only. The Thickness order is left, top, right, bottom.
                if (topBottom > 0 && leftRight > 0)
                {
                    return new Thickness(leftRight, topBottom, leftRight, topBottom);
                }
            }

            return new Thickness(0);
        }

        public override bool IsAvailable()
        {
            EpsonSureLabPrinterStatus status = EpsonSureLabPrinterStatus.Instance;

            // Checks only whether some loaded magazine width fits; paper type is ignored here, and
            // the status lock is not taken.
            return CanPrintWithThisPaperWidth(status.FrontMagazine.PaperWidth) ||
                CanPrintWithThisPaperWidth(status.BackMagazine.PaperWidth);
        }

        public bool VerifyPaperWidthAndType(OrderLine orderLine)
        {
            EpsonSureLabPrinterStatus status = EpsonSureLabPrinterStatus.Instance;

            lock (status.SyncObject)
            {
                // Width and paper type must both match within the same magazine, and the front
                // magazine is tried first.
                if (CanPrintWithThisPaperWidth(status.FrontMagazine.PaperWidth) && status.FrontMagazine.PaperType == orderLine.PaperType)
                {
                    return true;
                }

                if (CanPrintWithThisPaperWidth(status.BackMagazine.PaperWidth) && status.BackMagazine.PaperType == orderLine.PaperType)
                {
                    return true;
                }

                return false;
            }
        }

        protected override void OnSaving()
        {
            base.OnSaving();

            // Only brand-new objects generate a default product, so later edits to a saved channel
            // do not add another.
            if (Session.IsNewObject(this))
            {
                GenerateDefaultProduct(true);
            }
        }
    }
}
