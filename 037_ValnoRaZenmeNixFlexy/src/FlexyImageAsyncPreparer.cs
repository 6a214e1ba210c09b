namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using ValnoRa.Base;
    using ValnoRa.Base.Workers;

    /// <summary>
    /// The flexy image async preparer.
    /// </summary>
    public class FlexyImageAsyncPreparer : AsyncProcessor<FlexyImageRef>
    {
        #region Fields

        /// <summary>
        /// Multithreading Cache
        /// </summary>
        private readonly Dictionary<string, BitmapSource> cache = new Dictionary<string, BitmapSource>();
        
        /// <summary>
        /// The image provider.
        /// </summary>
        private readonly FlexyImageProvider imageProvider;

        /// <summary>
        /// The sync object.
        /// </summary>
        private readonly object syncObject = new object();
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexyImageAsyncPreparer"/> class.
        /// </summary>
        /// <param name="imageProvider">The image provider.</param>
        public FlexyImageAsyncPreparer(FlexyImageProvider imageProvider) : base(1)
        {
            this.imageProvider = imageProvider;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enqueue pages to preload and delete unused Flexy Images
        /// </summary>
        /// <param name="fPages">The f pages.</param>
        public void EnqueuePages(List<FlexyPage> fPages)
        {
            // Work still queued from an earlier call is dropped before the new page set is queued.
            this.ClearPendingOperations();

            // These cache ids are the keep-list, and any cache entry not among them is removed
            // below.
            var filesIDs = new List<string>();

            foreach (var fPage in fPages)
            {
                var images = fPage.Items.OfType<FlexyImage>();
                foreach (var fImage in images)
                {
                    if (fImage.HasContent())
                    {
                        var fRef = fImage.GetFlexyImageRef();
                        this.Enqueue(fRef);
                        // Only images with content are queued, so cache entries for empty images
                        // are removed.
                        filesIDs.Add(fRef.CacheId);
                    }
                }
            }

            // The cache is also changed by Process under the same lock, so trimming has to hold it
            // too.
            lock (this.syncObject)
            {
                // The keys are copied first because entries are removed while looping over them.
                foreach (var key in this.cache.Keys.ToList())
                {
                    if (!filesIDs.Contains(key))
                    {
                        this.cache.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the image from cache.
        /// Add the file to preloaded files and return a BitmapImage
        /// </summary>
        /// <param name="imageRef">The image reference.</param>
        /// <returns>
        /// A Preview of the image
        /// </returns>
        public BitmapSource GetImageFromCache(FlexyImageRef imageRef)
        {
            // The image is loaded on the calling thread under the lock if it isn't cached yet, so
            // this call can block until loading finishes.
            lock (this.syncObject)
            {
                // Ads the current image to Thread cache
                this.Process(imageRef);

                // The result is null only if the ref has no ImageRefId, or if the provider
                // returned a null bitmap and that null was cached.
                if (this.cache.ContainsKey(imageRef.CacheId))
                {
                    return this.cache[imageRef.CacheId];
                }

                return null;
            }
        }

        #endregion

        protected override void Process(FlexyImageRef item)
        {
            lock (this.syncObject)
            {
                // Each CacheId is loaded only once, and a null bitmap is also stored and never
                // retried.
                if (item.ImageRefId != null && !this.cache.ContainsKey(item.CacheId))
                {
                    var image = this.LoadImage(item);
                    this.cache.Add(item.CacheId, image);
                }
            }
        }

        #region Methods

        /// <summary>
        /// Loads an image as a BitmapSource
        /// </summary>
        /// <param name="imageRef">The image reference.</param>
        /// <returns>
        /// A BitmapSource
        /// </returns>
        private BitmapSource LoadImage(FlexyImageRef imageRef)
        {
            // Cached images are previews requested at 700x700.
            return this.imageProvider.GetBitmapImage(true, imageRef, new Size(700, 700));
        }

        #endregion
    }
}
