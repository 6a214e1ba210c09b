/*
 * Mirrors a presentation category tree as media groups: each child category becomes a nested group
 * and each other presentation item a media item, listed in the order GetSortedChildren returns.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    public class PresentationCategoryMediaGroup : MediaGroup
    {
        private readonly PresentationCategory category;

        public PresentationCategoryMediaGroup(PresentationCategory category, MediaGroup parent) : base(parent)
        {
            this.category = category;
        }

        public override string Description => string.Empty;

        public override string Name => category.Name;

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            // Position follows the sorted order across both kinds while SystemPosition separates
            // them: children [category, item, category] get positions 0, 1, 2 and system positions
            // 0, 1, 0.
            int idx = 0;

            // Built in full before returning, so GetSortedChildren is read once per call.
            List<MediaItem> result = new List<MediaItem>();
            foreach (PresentationItem item in this.category.GetSortedChildren())
            {
                PresentationCategory pr;
                if ((pr = (item as PresentationCategory)) != null)
                    result.Add(new PresentationCategoryMediaGroup(pr, this) { SystemPosition = 0, Position = idx });
                else
                    result.Add(new PresentationItemMediaItem(item, this) { SystemPosition = 1, Position = idx });
                idx++;
            }
            return result;
        }
    }
}
