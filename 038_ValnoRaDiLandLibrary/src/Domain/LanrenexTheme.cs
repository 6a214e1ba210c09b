/*
 * Holds one row of the Themes table, tied to a workflow by WorkflowID. DalvoVikReader fills
 * Graphics with rows whose ThemeID matches, sorted by Position.
 */
using System.Collections.Generic;
using Dev = DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    public class LanrenexTheme : LanrenexTableBase
    {
        #region properties mapped with db

        public string DescriptionLong { get; set; }
        public string DescriptionShort { get; set; }

        public int Image { get; set; }

        public int Position { get; set; }
        public int ThemeID { get; set; }
        public int WorkflowID { get; set; }
        #endregion propertied mapped with db

        #region navigation properties

        /// <summary>
        /// Null until DalvoVikReader assigns it during loading.
        /// </summary>
        public List<LanrenexGraphic> Graphics { get; set; }

        #endregion navigation properties
    }
}
