/*
 * Gathers photo search criteria into one object. Scalar criteria are freely settable, some as
 * nullable values, while the collection criteria are created empty by the constructor and can be
 * filled but not replaced by callers.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public class SearchPhotoCondition
    {
        public SearchPhotoCondition()
            : base()
        {
            // Both assignments repeat the type defaults, so a new condition starts with a zero
            // interval and a zero count.
            this.MoreRecentPhotosInterval = TimeSpan.Zero;
            this.MoreRecentPhotosCount = 0;
            // Creating every list here, together with the private setters, keeps each collection
            // non-null after construction, so callers add items instead of assigning new lists.
            this.Groups = new List<string>();
            this.NumberRanges = new List<Range<int>>();
            this.PhotoAcquisitions = new List<EventPhotoAcquisition>();
            this.Partecipations = new List<EventPartecipation>();
            this.Products = new List<Product>();
            this.Frames = new List<ProductFrame>();
            this.Tags = new List<EventTag>();
        }

        /// <summary>
        /// A nullable flag holds one of three states: null, true or false.
        /// </summary>
        public bool? Corrected { get; set; }
        public Event Event { get; set; }
        public bool? Examined { get; set; }
        public ICollection<ProductFrame> Frames { get; private set; }
        public ICollection<string> Groups { get; private set; }
        public bool? IsModifiedPhotoHorizontal { get; set; }
        public bool? IsOriginalPhotoHorizontal { get; set; }
        public int MoreRecentPhotosCount { get; set; }
        public TimeSpan MoreRecentPhotosInterval { get; set; }
        public ICollection<Range<int>> NumberRanges { get; private set; }
        public ICollection<EventPartecipation> Partecipations { get; private set; }
        public ICollection<EventPhotoAcquisition> PhotoAcquisitions { get; private set; }
        public ICollection<Product> Products { get; private set; }
        public ICollection<EventTag> Tags { get; private set; }
        public DateTime? TakenFrom { get; set; }
        public DateTime? TakenTo { get; set; }
        public bool? Visible { get; set; }
    }
}
