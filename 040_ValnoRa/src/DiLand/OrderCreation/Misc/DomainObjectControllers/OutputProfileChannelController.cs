/*
 * Manages the channels of an output profile in a domain object editor. It allows creating and
 * deleting only when system settings and the profile's CanModifyChannels permit, hides channels
 * with non-normal paper media when that feature is off, sorts the list, and offers a
 * generate-channels action. For Windows printer profiles, creating a channel opens a print dialog
 * for the profile's printer and builds a fixed-size channel from the chosen page size and print
 * ticket. Other profiles use the base creation, limited to the single channel type the profile
 * reports.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter;
    using ValnoRa.DiLand.Library.Utils;
    using ValnoRa.DiLand.WindowsApp;

    using DevExpress.Xpo;
    using System.Windows.Controls;
    using System.Printing;

    public class OutputProfileChannelController : AggregatedDomainObjectController<OutputProfileChannel, OutputProfile>
    {
        /// <summary>
        /// Profile whose channels are edited; read for permission checks, the creatable type,
        /// generation and Windows printer creation.
        /// </summary>
        readonly OutputProfile outputProfile;

        /// <summary>
        /// The base receives the profile and a selector for its Channels collection, which is where
        /// base listing reads items.
        /// </summary>
        public OutputProfileChannelController(OutputProfile outputProfile)
            : base(outputProfile, parent => parent.Channels)
        {
            this.outputProfile = outputProfile;
        }

        public override bool CanCreateNewObjects
        {
            get
            {
                // Creating is blocked on a IXVONO QuickLab that is not SL Pro, and on profiles that
                // forbid channel changes, before the base rules apply.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
                    return false;
                else if (!outputProfile.CanModifyChannels)
                    return false;
                else
                    return base.CanCreateNewObjects;
            }
        }

        /// <summary>
        /// Uses the same three checks as CanCreateNewObjects, in the same order.
        /// </summary>
        public override bool CanDeleteObjects
        {
            get
            {
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
                    return false;
                else if (!outputProfile.CanModifyChannels)
                    return false;
                else
                    return base.CanDeleteObjects;
            }
        }

        /// <summary>
        /// For Windows printer profiles the passed factory is ignored and the print dialog path is
        /// used; it may return null when nothing is created.
        /// </summary>
        public override DomainObject CreateObject(DependencyObject owner, Session session, Func<Session, DomainObject> func)
        {
            var windowsPrinter = outputProfile as WindowsPrinterOutputProfile;
            if (windowsPrinter != null)
                return CreateWindowsPrinterOutputProfileChannelObject(session, windowsPrinter);

            return base.CreateObject(owner, session, func);
        }

        public override IComparer GetComparer()
        {
            return new AlphanumOutputProfileChannelComparer();
        }

        /// <summary>
        /// Items that are not OutputProfileChannel pass the filter unchanged; only channels whose
        /// PaperMediaType differs from Normal are dropped.
        /// </summary>
        public override IList GetItems(Session session)
        {
            var items = base.GetItems(session).Cast<object>().ToList();
            if (!DiLandApp.Core.Features.SupportsPaperMediaTypes)
                items = items.Where(x =>
                {
                    var channel = x as OutputProfileChannel;
                    if (channel != null)
                    {
                        if (channel.PaperMediaType != PaperMediaType.Normal)
                            return false;
                    }
                    return true;
                }).ToList();
            return items;
        }

        protected override void AddActions(Action<DomainObjectControllerAction> add)
        {
            base.AddActions(add);

            // On a IXVONO QuickLab the generate action is always offered; otherwise only when the
            // profile supports generation.
            if(DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                add(new DomainObjectControllerAction("S_Config_OutputProfiles_GenerateChannels", GenerateChannels));
            else
            {
                // Both branches add the same action; only the condition for offering it differs.
                if (outputProfile.SupportsChannelsGeneration)
                    add(new DomainObjectControllerAction("S_Config_OutputProfiles_GenerateChannels", GenerateChannels));
            }
        }

        /// <summary>
        /// Exactly one creatable type, taken from the profile, so users cannot pick another channel
        /// class.
        /// </summary>
        protected override System.Collections.Generic.ICollection<DomainObjectCreableType> GetCreableTypes()
        {
            var result = new DomainObjectCreableType[]
            {
                DomainObjectCreableType.FromType(outputProfile.GetOutputProfileChannelType())
            };
            return result;
        }

        DomainObject CreateWindowsPrinterOutputProfileChannelObject(Session session, WindowsPrinterOutputProfile windowsPrinter)
        {
            // Without a printer name no dialog can target a printer, so no channel is created.
            if (windowsPrinter == null) return null;
            if (String.IsNullOrEmpty(windowsPrinter.PrinterName)) return null;

            var dlgPrint = PrintingUtils.CreatePrintDialog(windowsPrinter.PrinterName, null);
            if (dlgPrint.ShowDialog() == true)
            {
                var pageMediaSize = dlgPrint.PrintTicket.PageMediaSize;

                // PageMediaSize is in 1/96-inch units, so it is used as pixels directly,
                // rounded to whole pixels.
                var channelWidth = Convert.ToInt32(pageMediaSize.Width.Value);
                var channelHeight = Convert.ToInt32(pageMediaSize.Height.Value);
                // The name lists height before width, in whole centimetres: 297 mm becomes 29.7
                // and rounds to 30.
                var channelName = String.Format("{0} x {1} cm",
                    (int)Math.Round(MeasureUtils.ConvertPxToMm(channelHeight) / 10D),
                    (int)Math.Round(MeasureUtils.ConvertPxToMm(channelWidth) / 10D)
                    );

                // Min and max are set to the same size and IsVariable is false, so the channel
                // accepts only this exact page size.
                var channel = new WindowsPrinterOutputProfileChannel(session)
                {
                    Name = channelName,
                    MinWidth = channelWidth,
                    MaxWidth = channelWidth,
                    MinHeight = channelHeight,
                    MaxHeight = channelHeight,
                    IsVariable = false
                };
                channel.GlossyPrintTicket = PrintingUtils.ConvertPrintTicketToString(dlgPrint.PrintTicket);
                // Glossy and matte use the same ticket, copied from the dialog.
                channel.MattePrintTicket = channel.GlossyPrintTicket;


                // The session must be a NestedUnitOfWork; any other session type makes this cast
                // throw. The channel is added to the profile's copy in that nested session, not to
                // the outer object.
                var npSession = (NestedUnitOfWork)session;
                npSession.GetNestedObject(windowsPrinter).Channels.Add(channel);
                return channel;
            }
            
            // Reached when the dialog is cancelled or closed, so no channel is added.
            return null;
        }

        void GenerateChannels(DependencyObject owner)
        {
            FileInfoEx fileLibrary = null;
            var filter = outputProfile.GetFileFilterForChannelsGeneration();
            // Without a filter no file is asked for and generation runs with a null file; with
            // one, cancelling the file dialog stops generation.
            if (!String.IsNullOrEmpty(filter))
            {
                fileLibrary = DialogUtils.SelectFileToOpen(null, filter);
                if (fileLibrary == null) return;
            }
            
            outputProfile.GenerateChannels(fileLibrary);
        }
    }
}
