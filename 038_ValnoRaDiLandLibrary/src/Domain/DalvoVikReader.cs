/*
 * Loads a product catalogue from an XML index into in-memory lists, links the records into an
 * object graph, and answers lookups over it. The constructor reads the index into a DataSet, and
 * LoadFromDataSet maps each table to typed objects by reflection. It then wires workflows to their
 * parents, children, themes and shop formats, and connects themes, graphics, pages and backgrounds
 * through the join tables. Every public query depends on those lists, which are filled once in the
 * constructor and never reloaded. Images are looked up separately as checksum-named PNG files in
 * the given directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using mif = ValnoRa.Base.Imaging.ImagingUtils;
using su = ValnoRa.Base.SizeUtils;

namespace ValnoRa.DiLand.Library.Domain
{
    public class DalvoVikReader
    {
        #region fields

        /// <summary>
        /// Folder holding the "&lt;checksum&gt;.png" files read by GetFile and GetImage.
        /// </summary>
        private readonly DirectoryInfoEx directory;

        /// <summary>
        /// Each list below is assigned in LoadFromDataSet. A table missing from the index yields an
        /// empty list, not null.
        /// </summary>
        private List<LanrenexFlexyBackground> flexyBackgrounds;
        private List<LanrenexFlexyGraphic> flexyGraphics;
        private List<LanrenexFlexyLayout> flexyLayouts;
        private List<LanrenexFlexyTheme> flexyThemes;
        private List<LanrenexGraphicPage> graphicPages;
        private List<LanrenexGraphic> graphics;
        private List<LanrenexWorkflow> workflows;

        #endregion

        public DalvoVikReader(string directoryFullName, FileInfoEx indexFile)
        {
            directory = new DirectoryInfoEx(directoryFullName, true);

            // The whole index is read before any mapping, so a malformed file throws here and no
            // reader is built.
            var dataset = new DataSet();
            dataset.ReadXml(indexFile.FullName);

            this.LoadFromDataSet(dataset);
        }

        private List<LanrenexWorkflow> FilterWorkflows(ICollection<LanrenexWorkflow> input)
        {
            // Drops every workflow for which CollectionUtils.HasElements reports that the parsed
            // SkipBackground has elements. This runs before linking, so dropped workflows never
            // appear as a Parent or Child.
            return input.Where(x => !CollectionUtils.HasElements(x.ParseDetails().SkipBackground)).ToList();
        }

        public LanrenexWorkflow FindBestWorkflow(string wizardName, int width, int height)
        {
            // This query is deferred, so each of the three passes below re-runs it. Leaves with
            // more themes come first, so among equal matches the richest leaf wins; Themes is only
            // filled by LoadFromDataSet.
            var leaves = this.workflows
                .Where(x => x.Deepth == 5 && string.Equals(x.WizardName, wizardName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.Themes.Count);

            // 1. searching for the same ratio
            foreach (var leaf in leaves)
            {
                // First choice is a depth-5 leaf whose DimW×DimH ratio matches the request within
                // the 0.03 tolerance passed to HasSameRatio.
                if (SizeUtils.HasSameRatio(new Size(width, height), new Size(leaf.DimW, leaf.DimH), 0.03))
                {
                    return leaf;
                }
            }

            // 2. searching for the same orientation
            foreach (var leaf in leaves)
            {
                var originalSize = new Size(width, height);
                var leafSize = new Size(leaf.DimW, leaf.DimH);

                // This pass is reached only when no leaf matched the ratio. It takes the first
                // leaf, in theme-count order, that only shares the orientation.
                if (SizeUtils.HaveSameOrientations(originalSize, leafSize))
                {
                    return leaf;
                }
            }

            // 3. searching for the an adjusted workflow which have the same orientation
            foreach (var leaf in leaves)
            {
                var originalSize = new Size(width, height);
                var leafSize = new Size(leaf.DimW, leaf.DimH);

                // Last resort: the leaf size is first adjusted against the requested size, and
                // only then is its orientation compared.
                leafSize = SizeUtils.GetAdjustedSize(leafSize, originalSize);

                if (SizeUtils.HaveSameOrientations(originalSize, leafSize))
                {
                    return leaf;
                }
            }

            // Null when no leaf has this wizard name, or when none passes any of the three checks.
            return null;
        }

        public List<LanrenexWorkflow> GetAllWorkflows()
        {
            // Returns a new list, so callers may add or remove items without touching the reader;
            // the workflow objects themselves are shared.
            return this.workflows.ToList();
        }

        public IList<LanrenexFlexyBackground> GetBackgrounds(int flexyThemeID, int flexyGraphicID, DalvoVikBackgroundType? backgroundType, DalvoVikRatio? ratio)
        {
            var backgrounds = new List<LanrenexFlexyBackground>();

            // Theme backgrounds take priority. The graphic's backgrounds are used only when the
            // theme ID is not positive, is not found, or the theme has no backgrounds.
            if (flexyThemeID > 0)
            {
                var theme = this.GetFlexyThemeByID(flexyThemeID);

                if (theme != null)
                {
                    backgrounds.AddRange(theme.Backgrounds);
                }
            }

            if (backgrounds.Count == 0 && flexyGraphicID > 0)
            {
                var graphic = this.GetFlexyGraphicByID(flexyGraphicID);

                if (graphic != null)
                {
                    backgrounds.AddRange(graphic.Backgrounds);
                }
            }

            // Type and ratio filtering is applied to whichever set was collected above. A null
            // type or ratio is passed on unchanged.
            return DalvoVikHelper.SearchBackgrounds(backgrounds, backgroundType, ratio);
        }

        public FileInfoEx GetFile(int checksum)
        {
            // For example, checksum 48213 looks up "48213.png". The file is returned whether or
            // not it exists.
            var fileName = checksum + ".png";

            return directory.GetChildFile(fileName);
        }

        public LanrenexFlexyBackground GetFlexyBackgroundByID(int id)
        {
            return this.flexyBackgrounds.FirstOrDefault(x => x.BackgroundID == id);
        }

        public LanrenexFlexyGraphic GetFlexyGraphicByID(int id)
        {
            return this.flexyGraphics.FirstOrDefault(x => x.GraphicID == id);
        }

        public List<LanrenexFlexyLayout> GetFlexyLayouts()
        {
            return this.flexyLayouts.ToList();
        }

        public LanrenexFlexyTheme GetFlexyThemeByID(int id)
        {
            return this.flexyThemes.FirstOrDefault(x => x.ThemeID == id);
        }

        public LanrenexGraphic GetGraphicByID(int id)
        {
            return this.graphics.FirstOrDefault(x => x.GraphicID == id);
        }

        public BitmapImage GetImage(int checksum)
        {
            var file = this.GetFile(checksum);
            // A missing file gives null rather than an exception, so callers must check the
            // result.
            if (file.Exists == false)
            {
                return null;
            }

            return ValnoRa.Base.Imaging.ImagingUtils.GetBitmapImage(file.FullName, true);
        }

        public LanrenexWorkflow GetWorkflowByID(int id)
        {
            return this.workflows.FirstOrDefault(x => x.ID == id);
        }

        public List<LanrenexWorkflow> GetWorkflows(int parentID)
        {
            // Gives the direct children of parentID, sorted by Position. An unknown ID gives an
            // empty list.
            return this.workflows.Where(x => x.ParentID == parentID).OrderBy(x => x.Position).ToList();
        }

        private void LoadFromDataSet(DataSet dataSet)
        {
            // Workflows are filtered first, so all the linking below sees only the kept ones.
            this.workflows = this.FilterWorkflows(this.MapTo<LanrenexWorkflow>(dataSet.Tables["Workflow"]));
            this.flexyLayouts = this.MapTo<LanrenexFlexyLayout>(dataSet.Tables["BF_Layouts"]);
            this.flexyThemes = this.MapTo<LanrenexFlexyTheme>(dataSet.Tables["BF_Themes"]);
            this.flexyGraphics = this.MapTo<LanrenexFlexyGraphic>(dataSet.Tables["BF_Graphics"]);
            this.flexyBackgrounds = this.MapTo<LanrenexFlexyBackground>(dataSet.Tables["BF_Backgrounds"]);

            var themes = this.MapTo<LanrenexTheme>(dataSet.Tables["Themes"]);
            this.graphics = this.MapTo<LanrenexGraphic>(dataSet.Tables["Graphics"]);
            this.graphicPages = this.MapTo<LanrenexGraphicPage>(dataSet.Tables["GraphicsPages"]);

            var themesWorkflow = this.MapTo<LanrenexFlexyThemeWorkflow>(dataSet.Tables["BF_ThemesWorkflow"]);
            var themesBackground = this.MapTo<LanrenexFlexyThemeBackground>(dataSet.Tables["BF_ThemesBackground"]);
            var themesGraphic = this.MapTo<LanrenexFlexyThemeGraphic>(dataSet.Tables["BF_ThemesGraphic"]);
            var graphicsBackground = this.MapTo<LanrenexFlexyGraphicBackground>(dataSet.Tables["BF_GraphicsBackground"]);

            var shopsFormats = this.MapTo<LanrenexShopFormat>(dataSet.Tables["ShopsFormats"]);
            var formatsInfo = this.MapTo<LanrenexFormatInfo>(dataSet.Tables["FormatsInfo"]);

            // Each workflow's links are built from the full lists. With N workflows this pass is
            // quadratic.
            foreach (var workflow in this.workflows)
            {
                workflow.IsVisible = true;

                // SingleOrDefault requires workflow IDs to be unique. A ParentID with no kept
                // match leaves Parent null.
                workflow.Parent = this.workflows.SingleOrDefault(x => x.ID == workflow.ParentID);
                workflow.Children = this.workflows.Where(x => x.ParentID == workflow.ID).OrderBy(x => x.Position).ToList();

                workflow.Themes = themes.Where(x => x.WorkflowID == workflow.ID).OrderBy(x => x.Position).ToList();

                // The join table is reduced to a set of theme IDs before the flexy themes are
                // filtered and sorted by Position.
                var flexyThemeIDs = new HashSet<int>(themesWorkflow.Where(x => x.WorkflowID == workflow.ID).Select(x => x.ThemeID));
                workflow.FlexyThemes = this.flexyThemes.Where(x => flexyThemeIDs.Contains(x.ThemeID)).OrderBy(x => x.Position).ToList();

                // Shop formats are matched by FormatID against the workflow's ID and kept in
                // ascending RangeMin order.
                workflow.ShopFormats = shopsFormats.Where(x => x.FormatID == workflow.ID).OrderBy(x => x.RangeMin).ToList();
                workflow.FormatInfos = formatsInfo.Where(x => x.FormatInfoID == workflow.FormatInfoID).ToList();

                // Only the shop format starting at RangeMin 1 drives overrides, and at most one
                // may exist per workflow.
                var shopFormat = workflow.ShopFormats.SingleOrDefault(x => x.RangeMin == 1);
                if (shopFormat != null)
                {
                    if (shopFormat.IsVisible)
                    {
                        // Each custom value replaces the workflow's own value only when set. For
                        // example, CustomDimW 0 with DimW 210 keeps 210, while CustomDimW 297
                        // gives 297. CustomDetails is copied even when empty.
                        workflow.DescriptionShort = string.IsNullOrEmpty(shopFormat.CustomDescriptionShort) ? workflow.DescriptionShort : shopFormat.CustomDescriptionShort;
                        workflow.DescriptionLong = string.IsNullOrEmpty(shopFormat.CustomDescriptionLong) ? workflow.DescriptionLong : shopFormat.CustomDescriptionLong;
                        workflow.PagesMin = shopFormat.CustomPagesMin > 0 ? shopFormat.CustomPagesMin : workflow.PagesMin;
                        workflow.PagesMax = shopFormat.CustomPagesMax > 0 ? shopFormat.CustomPagesMax : workflow.PagesMax;
                        workflow.DimW = shopFormat.CustomDimW > 0 ? shopFormat.CustomDimW : workflow.DimW;
                        workflow.DimH = shopFormat.CustomDimH > 0 ? shopFormat.CustomDimH : workflow.DimH;
                        workflow.CustomDetails = shopFormat.CustomDetails;
                    }
                    else if (workflow.Deepth == 5)
                    {
                        workflow.IsVisible = false;
                    }
                }
                else if (workflow.Deepth == 5)
                {
                    workflow.IsVisible = false;
                }
            }

            // This runs only after the loop above, so parents already carry their shop-format
            // overrides when the leaves copy from them.
            foreach (var leaf in this.workflows.Where(x => x.Deepth == 5))
            {
                leaf.CopyPropertiesFromParent();
            }

            // Themes, graphics and flexy themes are linked after the workflow pass. This still
            // reaches workflow.Themes and FlexyThemes, because those lists hold the same objects.
            foreach (var theme in themes)
            {
                theme.Graphics = this.graphics.Where(x => x.ThemeID == theme.ThemeID).OrderBy(x => x.Position).ToList();
            }

            foreach (var graphic in this.graphics)
            {
                graphic.Pages = this.graphicPages.Where(x => x.GraphicID == graphic.GraphicID).OrderBy(x => x.Position).ToList();
            }

            foreach (var flexyTheme in this.flexyThemes)
            {
                // The theme–graphic and theme–background join tables are each reduced to ID sets
                // before selecting flexy graphics and backgrounds, both sorted by Position.
                var themesGraphicIDs = new HashSet<int>(themesGraphic.Where(x => x.ThemeID == flexyTheme.ThemeID).Select(x => x.GraphicID));
                flexyTheme.Graphics = this.flexyGraphics.Where(x => themesGraphicIDs.Contains(x.GraphicID)).OrderBy(x => x.Position).ToList();

                var themesBackgrouDIDs = new HashSet<int>(themesBackground.Where(x => x.ThemeID == flexyTheme.ThemeID).Select(x => x.BackgroundID));
                flexyTheme.Backgrounds = this.flexyBackgrounds.Where(x => themesBackgrouDIDs.Contains(x.BackgroundID)).OrderBy(x => x.Position).ToList();
            }

            foreach (var flexyGraphic in this.flexyGraphics)
            {
                // Backgrounds are attached to each flexy graphic through the graphic–background
                // join table, sorted by Position.
                var graphicsBackgroundIDs = new HashSet<int>(graphicsBackground.Where(x => x.GraphicID == flexyGraphic.GraphicID).Select(x => x.BackgroundID));
                flexyGraphic.Backgrounds = this.flexyBackgrounds.Where(x => graphicsBackgroundIDs.Contains(x.BackgroundID) && x.BackgroundType == x.BackgroundType && x.Ratio == x.Ratio).OrderBy(x => x.Position).ToList();
            }
        }

        /// <summary>
        /// Builds one T per row and copies each column whose name matches a readable and writable
        /// public property. A null table gives an empty list.
        /// </summary>
        private List<T> MapTo<T>(DataTable dt) where T : new()
        {
            var list = new List<T>();

            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    var obj = new T();

                    foreach (var prop in obj.GetType().GetProperties())
                    {
                        if (prop.CanRead && prop.CanWrite && dt.Columns.Contains(prop.Name))
                        {
                            object val = row[prop.Name];
                            // DBNull columns are skipped, so the property keeps its default, such
                            // as 0 or null. Other values are assigned without conversion, so the
                            // column type must match the property type.
                            if (val != DBNull.Value)
                            {
                                prop.SetValue(obj, val, null);
                            }
                        }
                    }

                    list.Add(obj);
                }
            }

            return list;
        }
    }
}
