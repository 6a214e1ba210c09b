/*
 * Reads image filter definitions from Filters.xml in the repository's filters directory, parsing
 * the file again on every call. One method lists the visible filters whose Id is non-negative as
 * ImageFilter items. The other returns the child elements of the filter with a given Id, detached
 * from the parsed tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class FilterManager
    {
        private FileInfoEx file;
        public FilterManager()
        {
            var filePath = DiLandRepository.Current.FiltersDirectory.GetChildFile("Filters.xml").FullName;
            this.file = new FileInfoEx(filePath);
        }

        public ICollection<XElement> GetImageFilterCommands(int filterId)
        {
            var result = new List<XElement>();
            var root = this.Load();
            // FirstOrDefault takes the first Filter element anywhere in the tree with that Id. An
            // element with no Id reads as -1, so it never matches a non-negative filterId.
            var filter = root.Descendants("Filter").Where(x => x.GetAttributeValueOrDefault("Id", -1) == filterId).FirstOrDefault();
            if (filter != null)
            {
                // ToList takes a snapshot because calling Remove while enumerating Elements() live
                // would cut the loop short. Each element is returned with no parent.
                foreach (var ele in filter.Elements().ToList())
                {
                    ele.Remove();
                    result.Add(ele);
                }
            }
            return result;
        }

        public ICollection<ImageFilter> GetImageFilters()
        {
            var result = new List<ImageFilter>();
            var root = this.Load();
            foreach (var ele in root.Descendants("Filter"))
            {
                var id = ele.GetAttributeValueOrDefault("Id", -1);
                var name = ele.GetAttributeValueOrDefault("Name", string.Empty);
                // A filter with no Visible attribute counts as visible. Id="3" with no Visible is
                // listed, while Id="-1" or a missing Id is skipped.
                var visible = ele.GetAttributeValueOrDefault("Visible", true);
                if (id >= 0)
                {
                    if (visible)
                    {
                        var item = new ImageFilter(id, name);
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        private XElement Load()
        {
            var content = System.IO.File.ReadAllText(this.file.FullName);
            return XElement.Parse(content);
        }
    }
}
