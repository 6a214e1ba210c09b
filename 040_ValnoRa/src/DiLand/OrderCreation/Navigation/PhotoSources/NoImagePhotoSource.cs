namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.Base.IO;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source that adds a special image that represents an empty space.
    /// </summary>
    internal class NoImagePhotoSource : PhotoSource
    {
        /// <summary>
        /// The directory that contains the special image
        /// </summary>
        private readonly DirectoryInfoEx directory;


        /// <summary>
        /// Initializes a new instance of the <see cref="NoImagePhotoSource"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public NoImagePhotoSource(String path)
        {
            // The false argument is passed unchanged to DirectoryInfoEx. The path is resolved
            // once, when the object is built.
            this.directory = new DirectoryInfoEx(path, false);
        }


        public override bool AutoSelectPhotos
        {
            get
            {
                // The special empty-space image is added without the customer having to select it.
                return true;
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="PhotoSource"/>.
        /// </summary>
        /// <value>
        /// The name of the <see cref="PhotoSource"/>.
        /// </value>
        /// <remarks>
        /// This name shouldn't be localized.
        /// </remarks>
        public override String Name
        {
            get
            {
                return "NoImage";
            }
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>
        /// The sequence of view steps.
        /// </returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // The media group is the fixed directory, so no customer interaction is needed.
            yield return new SetMediaGroupViewStep(this.directory.FullName);
        }
    }
}
