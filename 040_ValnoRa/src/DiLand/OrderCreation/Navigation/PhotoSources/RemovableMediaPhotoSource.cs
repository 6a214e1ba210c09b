namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source for removable media.
    /// </summary>
    internal class RemovableMediaPhotoSource : PhotoSource
    {
        /// <summary>
        /// The removable media behaviour
        /// </summary>
        private readonly RemovableMediaBehaviour behaviour;


        /// <summary>
        /// Initializes a new instance of the <see cref="RemovableMediaPhotoSource"/> class.
        /// </summary>
        /// <param name="behaviour">The removable media behaviour.</param>
        public RemovableMediaPhotoSource(RemovableMediaBehaviour behaviour)
        {
            this.behaviour = behaviour;
        }


        /// <summary>
        /// Gets the name of the <see cref="PhotoSource" />.
        /// </summary>
        /// <value>
        /// The name of the <see cref="PhotoSource" />.
        /// </value>
        /// <remarks>
        /// This name shouldn't be localized.
        /// </remarks>
        public override String Name
        {
            get
            {
                // The name comes from the behaviour, so sources that share a behaviour also share
                // a name.
                return this.behaviour.Name;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals(object obj)
        {
            RemovableMediaPhotoSource item = obj as RemovableMediaPhotoSource;
            // Two sources are equal when they hold the same behaviour instance. Reference
            // comparison is used here. GetHashCode is not overridden in this class.
            if (item != null && item.behaviour == this.behaviour)
            {
                return true;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>The sequence of view steps.</returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // Kis media is enabled before back navigation is disabled and before the insert
            // prompt, so the device is ready when the customer inserts the media.
            yield return new EnableKisMediaViewStep(this.GetKisMediaIndex());
            yield return new DisableKisMediaGoingBackViewStep();
            yield return new InsertRemovableMediaViewStep(this.behaviour);
        }

        /// <summary>
        /// Gets the kis media code.
        /// </summary>
        /// <returns>The kis media code.</returns>
        protected override String GetKisMediaCode()
        {
            // The kis media code comes from the behaviour, and it drives GetKisMediaIndex in the
            // first step.
            return this.behaviour.GetKisMediaCode();
        }
    }
}
