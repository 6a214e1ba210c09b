/*
 * Gives an Alvovex channel the print measures of another, linked channel and adds an option to
 * flip the image. Each save, and each validation while a link is set, copies DPI and minimum and
 * maximum width and height from LinkedOutputProfileChannel onto this channel. FlipImage is kept as
 * a custom property rather than a persisted column.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {

    public class AlvovexOutputProfileChannel : OutputProfileChannel {

        public AlvovexOutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// The link is set straight away, so measures can be copied from the first validation or
        /// save on.
        /// </summary>
        public AlvovexOutputProfileChannel(Session session, OutputProfileChannel channel)
            : base(session) {
            LinkedOutputProfileChannel = channel;
        }

        [DomainField("S_Config_OutputProfileChannels_Alvovex_FlipImage", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool FlipImage {
            // Reads false while the property has never been set.
            get { return GetCustomPropertyValue<bool>("FlipImage", false); }
            set { SetCustomPropertyValue<bool>("FlipImage", value); }
        }

        [DomainField("S_Config_Products_LinkedOutputProfileChannel", DomainFieldType.OutputProfileChannel, Mandatory = true), Exportable]
        public OutputProfileChannel LinkedOutputProfileChannel {
            get { return GetPropertyValue<OutputProfileChannel>("LinkedOutputProfileChannel"); }
            set { SetPropertyValue<OutputProfileChannel>("LinkedOutputProfileChannel", value); }
        }

        /// <summary>
        /// The three field names listed here match this class's Name, link and flip properties.
        /// </summary>
        public override string GetFields() {
            return "Name,LinkedOutputProfileChannel,FlipImage";
        }

        /// <summary>
        /// UpdateMeasures reads LinkedOutputProfileChannel, so it runs only when a link is set;
        /// a missing link only adds the error.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add) {
            if (LinkedOutputProfileChannel != null) {
                UpdateMeasures();
            }
            base.AddValidationErrors(add);
            if (LinkedOutputProfileChannel == null) {
                add("S_Config_OutputProfileChannels_Errors_LinkedChannelIsMandatory");
            }
        }

        protected override void OnSaving() {
            base.OnSaving();
            // Runs after the base save logic, so the copied measures are part of what is stored
            // for this channel.
            UpdateMeasures();
        }

        /// <summary>
        /// Overwrites this channel's own six measures with the linked ones, so values edited
        /// directly on this channel do not survive a save or a validation with a link set.
        /// </summary>
        private void UpdateMeasures() {
            DpiX = LinkedOutputProfileChannel.DpiX;
            DpiY = LinkedOutputProfileChannel.DpiY;
            MinWidthInMm = LinkedOutputProfileChannel.MinWidthInMm;
            MaxWidthInMm = LinkedOutputProfileChannel.MaxWidthInMm;
            MinHeightInMm = LinkedOutputProfileChannel.MinHeightInMm;
            MaxHeightInMm = LinkedOutputProfileChannel.MaxHeightInMm;
        }

    }
}
