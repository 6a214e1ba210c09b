/*
 * Carries the filters that the events views use to search photos. These are group and number
 * strings, lists of acquisitions, participations, tags and products, and integer indexes for
 * visibility, correction, examination and photo orientation.
 */
namespace ValnoRa.DiLand.WindowsApp.Events
{
    using ValnoRa.DiLand.Library.Domain;
    using System;
    using System.Collections.Generic;

    internal class SearchParameters
    {
        #region Constructors

        public SearchParameters()
        {
            // The four collections start empty and their setters are private, so they are never
            // null, and callers add or remove items rather than replace the lists.
            this.PhotoAcquisitions = new List<EventPhotoAcquisition>();
            this.Partecipations = new List<EventPartecipation>();
            this.Tags = new List<EventTag>();
            this.Products = new List<Product>();
            // VisibleIndex starts at 1, while the other four indexes start at 0; Groups and
            // Numbers are left null.
            this.VisibleIndex = 1;
            this.CorrectedIndex = 0;
            this.ExaminedIndex = 0;
            this.OriginalPhotoOrientationIndex = 0;
            this.ModifiedPhotoOrientationIndex = 0;
        }

        #endregion Constructors

        #region Properties

        public String Groups
        {
            get;
            set;
        }
        public Int32 ModifiedPhotoOrientationIndex
        {
            get;
            set;
        }
        public String Numbers
        {
            get;
            set;
        }
        public Int32 OriginalPhotoOrientationIndex
        {
            get;
            set;
        }
        public ICollection<EventPartecipation> Partecipations
        {
            get;
            private set;
        }
        public ICollection<EventPhotoAcquisition> PhotoAcquisitions
        {
            get;
            private set;
        }
        public ICollection<Product> Products
        {
            get;
            private set;
        }
        public ICollection<EventTag> Tags
        {
            get;
            private set;
        }
        public Int32 VisibleIndex
        {
            get;
            set;
        }
        public Int32 CorrectedIndex
        {
            get;
            set;
        }
        public Int32 ExaminedIndex
        {
            get;
            set;
        }

        #endregion Properties
    }
}
