/*
 * Reads a template folder on disk and answers questions about it: which styles, covers,
 * backgrounds, masks, page templates and text styles it offers, how many pages and images a
 * composition can have, and whether image caches need rebuilding. The constructor deserializes the
 * template XML when that file exists. Styles are deserialized on first request and kept in a
 * per-instance table keyed by style name. Most lookups go through FindStylePath, GetStyleDirectory
 * and GetStyleFile, which try the style's folder under "Styles" first and then fall back to the
 * template root. Page and image counting builds on GetPageByPosition, which expands variable pages
 * to fill a requested page count.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Drawing;
using System.ComponentModel;

namespace ValnoRa.DiLand {
  /// <summary>
  /// Holds one template root path for its lifetime. The template field stays null when no template
  /// file was found at construction, and the methods that read template members need it loaded.
  /// </summary>
  public sealed class TemplateManager {

    /// <summary>
    /// Suffixes of generated image caches. Tiny and Thumb both end with Cache, so IsCacheFile
    /// treats all three as cache files.
    /// </summary>
    private class Extensions {
      public const string Cache = ".cache";
      public const string Tiny = ".tiny.cache";
      public const string Thumb = ".thumb.cache";
    }

    /// <summary>
    /// Subfolder names for stock and user-added background images and masks, resolved per style
    /// through GetStyleDirectory.
    /// </summary>
    private class Directories {
      public const string BackImages = "BackImages";
      public const string Masks = "Masks";
      public const string CustomBackImages = "CustomBackImages";
      public const string CustomMasks = "CustomMasks";
    }

    private string path = null;
    private Template template = null;
    /// <summary>
    /// Deserialized TemplateStyle objects keyed by style name, filled by GetStyle. A style whose
    /// file is missing or yields no TemplateStyle is not stored, so it is looked up again on each
    /// call.
    /// </summary>
    private Hashtable styles = new Hashtable();

    /// <summary>
    /// Directory of the entry assembly, computed on first use in IsGraphicsVisible and then reused.
    /// </summary>
    private string cachedLocation = null;

    public TemplateManager(string path) {
      this.path = path;
      // The template file location comes from TemplateHelper; if nothing exists there, template
      // stays null.
      string filePath = TemplateHelper.GetTemplateFilePath(path);
      if (File.Exists(filePath)) {
        template = ValnoRa.Common.CommonHelper.DeserializeFromXmlFile(
          typeof(Template), filePath
        ) as Template;
      }
    }

    public string TemplatePath {
      get {
        return path;
      }
    }

    public Template Template {
      get {
        return template;
      }
    }

    /// <summary>
    /// Returns Styles/&lt;styleName&gt; under the template root when the name is valid and that
    /// folder exists, otherwise the root itself, so an unknown or empty style name resolves to the
    /// root. Example: root "T" and style "Blue" give "T/Styles/Blue" when that folder exists, else
    /// "T".
    /// </summary>
    private string FindStylePath(string styleName) {
      if (ValnoRa.Common.CommonHelper.IsValidString(styleName)) {
        string stylePath = Path.Combine(Path.Combine(path, "Styles"), styleName);
        if (Directory.Exists(stylePath)) {
          return stylePath;
        }
      }
      return path;
    }

    /// <summary>
    /// Two-level lookup: the directory under the resolved style folder, then the same name under
    /// the template root, then null, which callers must handle.
    /// </summary>
    public string GetStyleDirectory(string styleName, string directory) {
      string stylePath = FindStylePath(styleName);
      string result = Path.Combine(stylePath, directory);
      if (!Directory.Exists(result)) {
        result = Path.Combine(path, directory);
        if (!Directory.Exists(result)) {
          result = null;
        }
      }
      return result;
    }

    /// <summary>
    /// Unlike GetStyleDirectory, this has no root fallback: it always targets the resolved style
    /// folder and creates the directory there when absent.
    /// </summary>
    private string RequestStyleDirectory(string styleName, string directory) {
      string stylePath = FindStylePath(styleName);
      string result = Path.Combine(stylePath, directory);
      ValnoRa.Common.CommonHelper.CreateDirectoryIfNeed(result);
      return result;
    }

    /// <summary>
    /// Full paths of every file in the resolved directory, cache files included. Returns an empty
    /// list when no directory exists.
    /// </summary>
    private ArrayList GetStyleFiles(string styleName, string directory) {
      string stylePath = GetStyleDirectory(styleName, directory);
      if (stylePath != null) {
        string[] files = Directory.GetFiles(stylePath);
        return new ArrayList(files);
      }
      return new ArrayList();
    }
    
    /// <summary>
    /// Full maps to an empty suffix, so a full image is the base file itself. With Thumb, "a.jpg"
    /// becomes "a.jpg.thumb.cache".
    /// </summary>
    private string GetFileSuffixByImageType(TemplateImageType imageType) {
      if (imageType == TemplateImageType.Tiny) {
        return Extensions.Tiny;
      } else if (imageType == TemplateImageType.Thumb) {
        return Extensions.Thumb;
      } else {
        return string.Empty;
      }
    }
    
    /// <summary>
    /// Matches any name ending in ".cache", which also covers the tiny and thumb caches.
    /// </summary>
    private bool IsCacheFile(string filePath) {
      return (filePath.EndsWith(Extensions.Cache));
    }


    #region Common PageTemplates

    /// <summary>
    /// True when no two page templates share an orientation string. An empty list also returns
    /// true. CanSelectPageTemplate negates this result.
    /// </summary>
    private bool HasAllDifferentOrientations(ArrayList pageTemplates) {
      Hashtable orientations = new Hashtable();
      foreach (PageTemplate template in pageTemplates) {
        string key = template.GetPageImagesOrientationString();
        if (orientations.ContainsKey(key)) {
          return false;
        } else {
          orientations.Add(key, null);
        }
      }
      return true;
    }

    #endregion


    #region Template

    /// <summary>
    /// When the template sets a positive default minimum, the range runs from that minimum to the
    /// minimum plus the addable pages. For example, 20 and 10 give 20..30. Otherwise the range
    /// comes from GetPageRange.
    /// </summary>
    public Range SuggestNoOfPages() {
      if(template.DefaultMinNoOfPages > 0) {
        return new Range(
          template.DefaultMinNoOfPages, template.DefaultMinNoOfPages + template.DefaultMaxNoOfAddablePages
        );
      } else {
        return GetPageRange();
      }
    }

    /// <summary>
    /// Minimum and maximum both equal the number of defined pages unless any page is variable, in
    /// which case the maximum becomes MaxNoOfPages. With no Pages array the range is 0..0. Example:
    /// 3 pages, one of them variable, with MaxNoOfPages 999 give 3..999.
    /// </summary>
    public Range GetPageRange() {
      int min = 0;
      int max = 0;
      if (template.Pages != null) {
        min = template.Pages.Length;
        max = template.Pages.Length;
        foreach (Page page in template.Pages) {
          if (page.Variable) {
            max = template.MaxNoOfPages;
            break;
          }
        }
      }
      return new Range(min, max);
    }

    public bool IsLengthVariable() {
      if (template.Pages != null) {
        foreach (Page page in template.Pages) {
          if(page.Variable) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// For an even-only, variable-length template only parity matters, and the multiplicity test is
    /// skipped. Otherwise the count minus PagesToIgnoreInMultiplicity must divide evenly by
    /// pageMultiplicity. For example, 26 pages with 2 ignored and multiplicity 4 give 24 % 4 = 0,
    /// which is valid. A pageMultiplicity of zero throws DivideByZeroException on that branch.
    /// </summary>
    public bool IsValidNoOfPages(int noOfPages, bool acceptOnlyEvenPages, int pageMultiplicity) {
      if(acceptOnlyEvenPages && IsLengthVariable()) {
        return ((noOfPages % 2) == 0);
      } else if ((noOfPages - template.PagesToIgnoreInMultiplicity) % pageMultiplicity != 0) {
        return false;
      }
      return true;
    }

    #endregion


    #region Styles

    /// <summary>
    /// Full paths of the subfolders of Styles, skipping folders whose names start with "SD ". Empty
    /// when Styles does not exist.
    /// </summary>
    public ArrayList GetStyles() {
      ArrayList result = new ArrayList();
      string stylesFolder = Path.Combine(this.path, "Styles");
      if (Directory.Exists(stylesFolder)) {
        foreach (string folder in Directory.GetDirectories(stylesFolder)) {
          string name = (new DirectoryInfo(folder)).Name;
          if (!name.StartsWith("SD ")) {
            result.Add(folder);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns a single empty name when there are no styles, so callers always get at least one
    /// entry. That empty name resolves to the template root through FindStylePath.
    /// </summary>
    public ArrayList GetStyleNames() {
      ArrayList result = new ArrayList();
      IList styleList = GetStyles();
      if (styleList.Count == 0) {
        result.Add(string.Empty);
      } else {
        foreach (string folder in styleList) {
          result.Add((new DirectoryInfo(folder)).Name);
        }
      }
      return result;
    }

    /// <summary>
    /// Checks the table first, then finds TemplateStyle.xml through GetStyleFile (style folder,
    /// then root). Returns null when no file exists or deserialization yields no TemplateStyle.
    /// </summary>
    public TemplateStyle GetStyle(string styleName) {
      TemplateStyle result = styles[styleName] as TemplateStyle;
      if (result == null) {
        string fileName = GetStyleFile(styleName, "TemplateStyle.xml");
        if (File.Exists(fileName)) {
          result = ValnoRa.Common.CommonHelper.DeserializeFromXmlFile(typeof(TemplateStyle),
            fileName
          ) as TemplateStyle;
          if (result != null) {
            styles.Add(styleName, result);
          }
        }
      }
      return result;
    }

    #endregion


    #region Covers

    /// <summary>
    /// Files in the style's Covers folder, or in the root's Covers folder as a fallback.
    /// </summary>
    public ArrayList GetCovers(string styleName) {
      return GetStyleFiles(styleName, "Covers");
    }

    #endregion


    #region Custom Images

    /// <summary>
    /// Returns bare file names rather than paths, with cache files left out.
    /// </summary>
    public ArrayList GetCustomImagesFileList(string styleName, string customImagesDirectory) {
      ArrayList result = new ArrayList();
      ArrayList allFiles = GetStyleFiles(styleName, customImagesDirectory);
      foreach (string filePath in allFiles) {
        if (!IsCacheFile(filePath)) {
          string fileName = Path.GetFileName(filePath);
          result.Add(fileName);
        }
      }
      return result;
    }

    /// <summary>
    /// Copies into the style's folder, creating it if needed, and overwrites a file of the same
    /// name. The directory part of the source path is dropped.
    /// </summary>
    public void AddCustomImage(string styleName, string customImagesDirectory, string filePath) {
      string dir = RequestStyleDirectory(styleName, customImagesDirectory);
      string fileName = Path.GetFileName(filePath);
      string destinationPath = Path.Combine(dir, fileName);
      File.Copy(filePath, destinationPath, true);
    }

    /// <summary>
    /// Deletes the image together with its tiny and thumb cache files. The folder comes from
    /// GetStyleDirectory, so it may be the root-level folder when the style has none.
    /// </summary>
    public void RemoveCustomImage(string styleName, string customImagesDirectory, string fileName) {
      string dir = GetStyleDirectory(styleName, customImagesDirectory);
      string filePath = Path.Combine(dir, fileName);
      ValnoRa.Common.CommonHelper.ForceDeleteFile(filePath);
      ValnoRa.Common.CommonHelper.ForceDeleteFile(filePath + Extensions.Tiny);
      ValnoRa.Common.CommonHelper.ForceDeleteFile(filePath + Extensions.Thumb);
    }

    #endregion


    #region Backgrounds

    /// <summary>
    /// Each non-cache file becomes a Background with Name set to the file name without extension
    /// and Value to the full file name. For example, "sea.jpg" gives Name "sea" and Value
    /// "sea.jpg".
    /// </summary>
    private void GetBackgroundsByDirectory(string styleName, string directory, ArrayList result) {
      ArrayList imageList = GetStyleFiles(styleName, directory);
      foreach (string absFilePath in imageList) {
        if (!IsCacheFile(absFilePath)) {
          Background background = new Background();
          background.Name = Path.GetFileNameWithoutExtension(absFilePath);
          background.Value = Path.GetFileName(absFilePath);
          result.Add(background);
        }
      }
    }

    /// <summary>
    /// Custom background images come first. If the style lists backgrounds, those are filtered.
    /// With selectableOnly, a listed background must have CanSelect and, unless it is a color, a
    /// full-size image that GetBackImage can find. Without a list, the non-cache files in
    /// BackImages are added instead. A missing style gives an empty list.
    /// </summary>
    public ArrayList GetBackgrounds(string styleName, bool selectableOnly) {
      ArrayList result = new ArrayList();
      TemplateStyle style = GetStyle(styleName);
      if (style != null) {
        GetBackgroundsByDirectory(styleName, Directories.CustomBackImages, result);
        if (style.Backgrounds != null) {
          foreach (Background background in style.Backgrounds) {
            if ((selectableOnly && background.CanSelect) || !selectableOnly) {
              bool addThis = true;
              if (!background.IsColor()) {
                if (selectableOnly) {
                  addThis = (GetBackImage(styleName, background.Value, TemplateImageType.Full) != null);
                }
              }
              if (addThis) {
                result.Add(background);
              }
            }
          }
        } else {
          GetBackgroundsByDirectory(styleName, Directories.BackImages, result);
        }
      }
      return result;
    }

    #endregion

    #region Masks

    /// <summary>
    /// Files are collected only when the style resolves, so a style without a TemplateStyle.xml has
    /// no masks. Results are full paths.
    /// </summary>
    private void GetMasksByDirectory(string styleName, string folder, ArrayList result) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null) {
        ArrayList imageList = GetStyleFiles(styleName, folder);
        foreach (string absFilePath in imageList) {
          if (!IsCacheFile(absFilePath)) {
            result.Add(absFilePath);
          }
        }
      }
    }

    /// <summary>
    /// Custom masks are listed before stock masks.
    /// </summary>
    public ArrayList GetMasks(string styleName) {
      ArrayList result = new ArrayList();
      GetMasksByDirectory(styleName, Directories.CustomMasks, result);
      GetMasksByDirectory(styleName, Directories.Masks, result);
      return result;
    }

    #endregion


    #region PageTemplates

    /// <summary>
    /// Builds a new list from the style's text style array. Empty when the style or its array is
    /// missing.
    /// </summary>
    public ArrayList GetTextStyles(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.TextStyles != null) {
        return new ArrayList(style.TextStyles);
      }
      return new ArrayList();
    }

    /// <summary>
    /// A null group matches every page template. Otherwise groups are compared case-insensitively.
    /// Templates whose graphics IsGraphicsVisible hides are dropped.
    /// </summary>
    public ArrayList GetPageTemplates(string styleName, string group) {
      ArrayList result = new ArrayList();
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.PageTemplates != null) {
        foreach (PageTemplate pt in style.PageTemplates) {
          if (group == null || string.Compare(pt.Group, group, true) == 0) {
            if (IsGraphicsVisible(pt.Graphics)) {
              result.Add(pt);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Picks uniformly among the filtered templates using a new Random each call. Returns null when
    /// none match.
    /// </summary>
    public string GetRandomPageTemplateId(string styleName, string pageTemplateGroup) {
      ArrayList list = GetPageTemplates(styleName, pageTemplateGroup);
      if (list.Count > 0) {
        Random r = new Random();
        int number = r.Next(list.Count);
        PageTemplate pt = list[number] as PageTemplate;
        if (pt != null) {
          return pt.PageTemplateId;
        }
      }
      return null;
    }

    /// <summary>
    /// Filters the group's visible page templates down to those whose GetNoOfImages equals the
    /// requested count.
    /// </summary>
    public ArrayList GetPageTemplatesByNoOfImages(string styleName, int noOfImages, string group) {
      ArrayList result = new ArrayList();
      foreach (PageTemplate pageTemplate in GetPageTemplates(styleName, group)) {
        if (pageTemplate.GetNoOfImages() == noOfImages) {
          result.Add(pageTemplate);
        }
      }
      return result;
    }

    /// <summary>
    /// Searches all backgrounds, selectable or not. A miss returns a new default Background instead
    /// of null.
    /// </summary>
    public Background GetBackgroundByValue(string styleName, string value) {
      foreach (Background background in GetBackgrounds(styleName, false)) {
        if (background.Value == value) {
          return background;
        }
      }
      return new Background();
    }

    /// <summary>
    /// For each page template in the group, counts the images with CanChange, then takes the
    /// smallest and largest counts. Templates with no Images array are skipped. Example: counts 2,
    /// 4 and 3 give 2..4.
    /// </summary>
    private Range GetPageImageRange(string styleName, string group) {
      int min = 0;
      bool hasMin = false;
      int max = 0;
      foreach (PageTemplate template in GetPageTemplates(styleName, group)) {
        int counter = 0;
        if (template.Images != null) {
          foreach (PageImage image in template.Images) {
            if (image.CanChange) {
              counter++;
            }
          }
          // The first counted page template sets min, including 0 when it has no changeable
          // images. Later templates can only lower it.
          if(!hasMin || min > counter) {
            min = counter;
            hasMin = true;
          }
          if(max == 0 || max < counter) {
            max = counter;
          }
        }
      }
      return new Range(min, max);
    }

    /// <summary>
    /// Expands the template to noOfPages pages and sums image counts over pages whose Images fill
    /// type is Auto. A page with a known PageTemplateId adds that template's exact count to both
    /// ends. Otherwise it adds the min and max of its group's range. Example: one page with a
    /// 3-image template plus one page whose group ranges 1..4 gives 4..7.
    /// </summary>
    private Range GetImageRangePerNoOfPages(string styleName, int noOfPages) {
      int min = 0;
      int max = 0;
      if (template.Pages != null) {
        for (int i = 0; i < noOfPages; i ++) {
          Page page = GetPageByPosition(i, noOfPages);
          if (page != null && page.Images == PageImagesFillType.Auto) {
            PageTemplate pageTemplate = GetPageTemplateById(styleName, page.PageTemplateId);
            if (pageTemplate != null) {
              int number = pageTemplate.GetNoOfImages();
              min += number;
              max += number;
            } else {
              Range range = GetPageImageRange(styleName, page.PageTemplateGroup);
              min += range.Min;
              max += range.Max;              
            }
          }
        }
      }
      return new Range(min, max);
    }

    /// <summary>
    /// Takes the minimum from the page layout at minNoOfPages and the maximum from the layout at
    /// maxNoOfPages. Page counts in between are not visited.
    /// </summary>
    public Range GetImageRangePerPageRange(string styleName, int minNoOfPages, int maxNoOfPages) {
      Range range = GetImageRangePerNoOfPages(styleName, minNoOfPages);
      int min = range.Min;
      int max = range.Max;
      if (minNoOfPages != maxNoOfPages) {
        max = GetImageRangePerNoOfPages(styleName, maxNoOfPages).Max;
      }
      return new Range(min, max);
    }

    #endregion



    #region Files/Directories

    /// <summary>
    /// Same fallback as GetStyleDirectory but for a file: the style folder, then the root, then
    /// null.
    /// </summary>
    public string GetStyleFile(string styleName, string fileName) {
      string stylePath = FindStylePath(styleName);
      string result = Path.Combine(stylePath, fileName);
      if (!File.Exists(result)) {
        result = Path.Combine(path, fileName);
        if (!File.Exists(result)) {
          result = null;
        }
      }
      return result;
    }

    /// <summary>
    /// Style selection is offered only when at least one style folder not starting with "SD "
    /// exists.
    /// </summary>
    public bool CanSelectStyle() {
      return GetStyles().Count > 0;
    }

    public bool CanSelectCover(string styleName) {
      return GetCovers(styleName).Count > 0;
    }

    /// <summary>
    /// A background is selectable only when the style allows it, no fixed Background is set, and at
    /// least one selectable background resolves.
    /// </summary>
    public bool CanSelectBackground(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.CanSelectBackground &&
        !ValnoRa.Common.CommonHelper.IsValidString(style.Background) && GetBackgrounds(styleName, true).Count > 0) {
        return true;
      } else {
        return false;
      }
    }

    public bool CanChangeMask(string styleName) {
      return (GetMasks(styleName).Count > 0);
    }

    /// <summary>
    /// Only templates with a single, non-variable page and no fixed page template qualify. Among
    /// the page's group templates with the given image count, there must be more than one, and at
    /// least two must share an orientation.
    /// </summary>
    public bool CanSelectPageTemplate(string styleName, int noOfImages) {
      if (template.Pages != null && template.Pages.Length == 1) {
        Page page = template.Pages[0];
        if (!page.Variable && !ValnoRa.Common.CommonHelper.IsValidString(page.PageTemplateId) && page.CanChangePageTemplate) {
          ArrayList pageTemplateList = GetPageTemplatesByNoOfImages(
            styleName, noOfImages, page.PageTemplateGroup
          );
          if (pageTemplateList.Count > 1) {
            return !HasAllDifferentOrientations(pageTemplateList);
          }
        }

      }
      return false;
    }

    /// <summary>
    /// Looks for backImage plus the size suffix in the resolved directory and returns the path only
    /// if that file exists. For example, "sea.jpg" at Tiny looks for "sea.jpg.tiny.cache".
    /// </summary>
    public string GetBackImageByDirectory(string styleName, string backImage, TemplateImageType imageType, string directory) {
      string folder = GetStyleDirectory(styleName, directory);
      if (folder != null) {
        string suffix = GetFileSuffixByImageType(imageType);
        string fileName = backImage + suffix;

        string filePath = Path.Combine(folder, fileName);
        if (File.Exists(filePath)) {
          return filePath;
        }
      }
      return null;
    }

    /// <summary>
    /// Stock BackImages are tried before CustomBackImages, so a stock image wins over a custom one
    /// with the same name.
    /// </summary>
    public string GetBackImage(string styleName, string backImage, TemplateImageType imageType) {
      string result = GetBackImageByDirectory(styleName, backImage, imageType, Directories.BackImages);
      if (result == null) {
        result = GetBackImageByDirectory(styleName, backImage, imageType, Directories.CustomBackImages);
      }
      return result;
    }

    private string GetMaskByDirectory(string styleName, string mask, TemplateImageType imageType, string folder) {
      string maskPath = GetStyleDirectory(styleName, folder);
      if (maskPath != null) {
        string suffix = GetFileSuffixByImageType(imageType);
        string fileName = mask + suffix;

        string filePath = Path.Combine(maskPath, fileName);
        if (File.Exists(filePath)) {
          return filePath;
        }
      }
      return null;
    }

    /// <summary>
    /// Stock Masks are tried before CustomMasks, mirroring GetBackImage.
    /// </summary>
    public string GetMask(string styleName, string mask, TemplateImageType imageType) {
      string result = GetMaskByDirectory(styleName, mask, imageType, Directories.Masks);
      if (result == null) {
        result = GetMaskByDirectory(styleName, mask, imageType, Directories.CustomMasks);
      }
      return result;
    }

    /// <summary>
    /// Thumbnails come from PageTemplateImages, named after the page template id plus ".jpg" and
    /// the thumb suffix. Other sizes use the template's Background file in PageBackImages. With
    /// alpha, ".alpha" is inserted before the extension, so "p1.png" becomes "p1.alpha.png", and
    /// then the size suffix is appended.
    /// </summary>
    public string GetPageTemplateBackImage(string styleName, PageTemplate pt, bool alpha, TemplateImageType imageType) {
      if (imageType == TemplateImageType.Thumb) {
        string dir = GetPageTemplateImagesPath(styleName);
        if (dir != null) {
          string suffix = GetFileSuffixByImageType(imageType);
          string fileName = pt.PageTemplateId + ".jpg" + suffix;
          string filePath = Path.Combine(dir, fileName);
          if (File.Exists(filePath)) {
            return filePath;
          }
        }
      } else {
        string back = pt.Background;
        if (ValnoRa.Common.CommonHelper.IsValidString(back)) {
          string dir = GetStyleDirectory(styleName, "PageBackImages");
          if (dir != null) {
            string fileName = back;
            if (alpha) {
              fileName = Path.ChangeExtension(fileName, ".alpha" + Path.GetExtension(fileName));
            }
            string filePath = Path.Combine(dir, fileName + GetFileSuffixByImageType(imageType));
            if (File.Exists(filePath)) {
              return filePath;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Exact, case-sensitive id match over the style's text styles. Returns null when none matches.
    /// </summary>
    public TextStyle GetTextStyleById(string styleName, string textStyleId) {
      foreach (TextStyle textStyle in GetTextStyles(styleName)) {
        if (textStyle.TextStyleId == textStyleId) {
          return textStyle;
        }
      }
      return null;
    }

    /// <summary>
    /// Each non-variable page takes one position, and each variable page is repeated noOfPages -
    /// Pages.Length + 1 times. Example: 4 defined pages with the third variable and noOfPages 10
    /// give 7 copies of it, so positions 2..8 map to it and position 9 maps to the fourth page.
    /// When noOfPages is below the defined count, the repeat count is zero or less and variable
    /// pages are left out. Out-of-range positions return null.
    /// </summary>
    public Page GetPageByPosition(int position, int noOfPages) {
      if (template.Pages != null) {
        int variablePages = 1;
        foreach (Page page in template.Pages) {
          if (page.Variable) {
            variablePages = noOfPages - template.Pages.Length + 1;
            break;
          }
        }

        ArrayList pages = new ArrayList();
        foreach (Page page in template.Pages) {
          if (page.Variable) {
            for (int i = 0; i < variablePages; i++) {
              pages.Add(page);
            }
          } else {
            pages.Add(page);
          }
        }

        if (position >= 0 && position < pages.Count) {
          return pages[position] as Page;
        }
      }
      return null;
    }

    /// <summary>
    /// Searches every group, but only among visible templates, because it goes through
    /// GetPageTemplates.
    /// </summary>
    public PageTemplate GetPageTemplateById(string styleName, string pageTemplateId) {
      foreach (PageTemplate pt in GetPageTemplates(styleName, null)) {
        if (pt.PageTemplateId == pageTemplateId) {
          return pt;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns PageTemplateImages beside whichever TemplateStyle.xml GetStyleFile finds, in the
    /// style folder or the root.
    /// </summary>
    public string GetPageTemplateImagesPath(string styleName) {
      string filePath = GetStyleFile(styleName, "TemplateStyle.xml");
      string dir = Path.GetDirectoryName(filePath);
      return Path.Combine(dir, "PageTemplateImages");
    }

    public bool HasToGenerateCache() {
      return (HasToGenerateAllCache() || HasToGenerateCustomImagesCache());
    }

    /// <summary>
    /// Compares the Version stored in the root's Template.cache ini file (0 when absent) with the
    /// template's Version. A higher template version means the caches must be regenerated.
    /// </summary>
    public bool HasToGenerateAllCache() {
      string iniFile = Path.Combine(path, "Template.cache");
      Org.Mentalis.Files.IniReader reader = new Org.Mentalis.Files.IniReader(iniFile);
      int currentVersion = reader.ReadInteger("Template", "Version", 0);
      return currentVersion < this.template.Version;
    }

    /// <summary>
    /// True when any non-cache file lacks either its tiny or its thumb cache file. A missing or
    /// empty directory returns false. Matching uses the exact path strings from the same listing.
    /// </summary>
    private bool HasToGenerateCustomImagesCacheInDirectory(string directory) {
      if (Directory.Exists(directory)) {
        string[] cf = Directory.GetFiles(directory);
        if (cf != null && cf.Length > 0) {
          ArrayList files = new ArrayList(cf);
          foreach (string filePath in files) {
            if (!IsCacheFile(filePath)) {
              string tinyFileName = filePath + Extensions.Tiny;
              string thumbFileName = filePath + Extensions.Thumb;
              if (!files.Contains(thumbFileName) || !files.Contains(tinyFileName)) {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Checks each subdirectory returned by GetAllSubDirs whose name matches CustomBackImages or
    /// CustomMasks, case-insensitively, and stops at the first one needing caches.
    /// </summary>
    public bool HasToGenerateCustomImagesCache() {
      ArrayList dirNames = new ArrayList();
      dirNames.Add(Directories.CustomBackImages);
      dirNames.Add(Directories.CustomMasks);
      ArrayList subDirs = ValnoRa.Common.CommonHelper.GetAllSubDirs(path);
      foreach (string subDir in subDirs) {
        foreach (string name in dirNames) {
          if (string.Compare((new DirectoryInfo(subDir)).Name, name, true) == 0 && HasToGenerateCustomImagesCacheInDirectory(subDir)) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the current template Version, so HasToGenerateAllCache returns false until that
    /// version rises.
    /// </summary>
    public void SetCacheGenerated() {
      string iniFile = Path.Combine(path, "Template.cache");
      Org.Mentalis.Files.IniReader reader = new Org.Mentalis.Files.IniReader(iniFile);
      reader.Write("Template", "Version", template.Version);
    }

    /// <summary>
    /// Walks the valid page counts upward and returns true at the first count whose image range
    /// contains noOfImages. While ranges stay below noOfImages, minNoOfImages records the latest
    /// range maximum. The first range above noOfImages stores its minimum in maxNoOfImages and
    /// returns false. Example: 10 images with ranges 4..8 at 10 pages and 12..16 at 12 pages give
    /// min 8 and max 12. Ref values not reached are left untouched.
    /// </summary>
    public bool GetNoOfImagesToCompleteComposition(
      string styleName, 
      int noOfImages, 
      int minNoOfPages, 
      int maxNoOfPages, 
      bool acceptOnlyEvenPages,
      int pageMultiplicity,
      ref int minNoOfImages, 
      ref int maxNoOfImages
    ) {
      for (int i = minNoOfPages; i <= maxNoOfPages; i++) {
        if (IsValidNoOfPages(i, acceptOnlyEvenPages, pageMultiplicity)) {
          Range range = GetImageRangePerNoOfPages(styleName, i);
          if (ValnoRa.Common.CommonHelper.IsInRange(noOfImages, range.Min, range.Max)) {
            return true;
          } else if (range.Max < noOfImages) {
            minNoOfImages = range.Max;
          } else {
            maxNoOfImages = range.Min;
            return false;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Finds the smallest and largest valid page counts whose image range contains noOfImages.
    /// After the first match, the first valid count that does not match ends the scan, so only one
    /// contiguous run is reported. With no match, the result is int.MaxValue..int.MinValue.
    /// </summary>
    public Range GetCompositionPageRange(string styleName, int noOfImages, int minNoOfPages, int maxNoOfPages, bool acceptOnlyEvenPages, int pageMultiplicity) {
      int min = int.MaxValue;
      int max = int.MinValue;
      bool outScope = false;
      for (int i = minNoOfPages; i <= maxNoOfPages; i++) {
        if (IsValidNoOfPages(i, acceptOnlyEvenPages, pageMultiplicity)) {
          Range range = GetImageRangePerNoOfPages(styleName, i);
          if (ValnoRa.Common.CommonHelper.IsInRange(noOfImages, range.Min, range.Max)) {
            if (i < min) {
              min = i;
            }
            if (i > max) {
              max = i;
              outScope = true;
            }
          } else if (outScope) {
            break;
          }
        }
      }
      return new Range(min, max);
    }

    /// <summary>
    /// A style-wide RemoteCode takes precedence over the page template's. Returns null when neither
    /// is set.
    /// </summary>
    public string GetRemoteCode(string styleName, string pageTemplateId) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && ValnoRa.Common.CommonHelper.IsValidString(style.RemoteCode)) {
        return style.RemoteCode;
      } else {
        PageTemplate pt = GetPageTemplateById(styleName, pageTemplateId);
        if (pt != null && ValnoRa.Common.CommonHelper.IsValidString(pt.RemoteCode)) {
          return pt.RemoteCode;
        }
      }
      return null;
    }

    /// <summary>
    /// Same precedence as GetRemoteCode, but returns an empty string instead of null.
    /// </summary>
    public string GetGraphics(string styleName, string pageTemplateId) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && ValnoRa.Common.CommonHelper.IsValidString(style.DefaultGraphics)) {
        return style.DefaultGraphics;
      } else {
        PageTemplate pt = GetPageTemplateById(styleName, pageTemplateId);
        if (pt != null && ValnoRa.Common.CommonHelper.IsValidString(pt.Graphics)) {
          return pt.Graphics;
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Only the directory's existence is checked; the returned file may not exist.
    /// </summary>
    public string GetPreviewImagePath(string styleName, string fileName) {
      string dir = GetStyleDirectory(styleName, "PreviewImages");
      if (dir != null) {
        return Path.Combine(dir, fileName);
      }
      return null;
    }

    #endregion

    #region Graphics components

    /// <summary>
    /// Empty graphics are always visible. Otherwise reads an ini file in the Data folder next to
    /// the entry assembly, using the template folder name as the section and the graphics name as
    /// the key, both passed through PurgeName. A value of 0 or a missing key means visible, and any
    /// other value hides it. Without the file, everything is visible.
    /// </summary>
    private bool IsGraphicsVisible(string graphics) {
      if(graphics == null || graphics.Length == 0) {
        return true;
      }
      string templateCode = (new DirectoryInfo(path)).Name;
      if(cachedLocation == null) {
        cachedLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
      }
      string file = ValnoRa.Common.CommonHelper.CombinePaths(
        cachedLocation,
        "Data",
        "PrezziGrafiche.ini"
      );
      if(File.Exists(file)) {
        Org.Mentalis.Files.IniReader ini = new Org.Mentalis.Files.IniReader(file);
        string section = ValnoRa.Common.CommonHelper.PurgeName(templateCode);
        string key = ValnoRa.Common.CommonHelper.PurgeName(graphics);
        int visible = ini.ReadInteger(section, key, 0);
        return (visible == 0);
      } else {
        return true;
      }
    }
    
    /// <summary>
    /// Filters the style's gadget graphics by the same visibility rule used for page templates.
    /// </summary>
    public ArrayList GetGadgetGraphics(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.Graphics != null) {
        ArrayList result = new ArrayList();
        foreach(GadgetGraphic g in style.Graphics) {
          if (IsGraphicsVisible(g.Name)) {
            result.Add(g);
          }
        }
        return result;
      }
      return new ArrayList();
    }

    /// <summary>
    /// True only when at least one gadget graphic survives the visibility filter.
    /// </summary>
    public bool CanSelectGadgetGraphics(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && GetGadgetGraphics(styleName).Count > 0) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a new list from the style's color array. Empty when the style or the array is
    /// missing.
    /// </summary>
    public ArrayList GetGadgetColors(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.Colors != null) {
        return new ArrayList(style.Colors);
      }
      return new ArrayList();
    }

    public bool CanSelectGadgetColor(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && GetGadgetColors(styleName).Count > 0) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a new list from the style's size array. Empty when the style or the array is missing.
    /// </summary>
    public ArrayList GetGadgetSizes(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && style.Sizes != null) {
        return new ArrayList(style.Sizes);
      }
      return new ArrayList();
    }

    public bool CanSelectGadgetSize(string styleName) {
      TemplateStyle style = GetStyle(styleName);
      if (style != null && GetGadgetSizes(styleName).Count > 0) {
        return true;
      }
      return false;
    }

    #endregion

  }

  /// <summary>
  /// Root element read by TemplateManager. MaxSize is get-only and computed from MaxWidth and
  /// MaxHeight, so XmlSerializer does not write it.
  /// </summary>
  public class Template {
    public Size MaxSize { get { return new Size(MaxWidth, MaxHeight); } }
    [XmlAttribute]
    public string Name = string.Empty;
    [XmlAttribute]
    public int Version = 1;
    [XmlAttribute]
    public string NoRangePhotoSelected0 = string.Empty;
    [XmlAttribute]
    public string CompositionViewTitle = string.Empty;
    [XmlAttribute]
    public string Group = string.Empty;
    [XmlAttribute]
    public string PSType = string.Empty;
    [XmlAttribute]
    public int FixedCompositionMode = -1;
    /// <summary>
    /// With DefaultValue, XmlSerializer omits the attribute whenever the field equals that value.
    /// </summary>
    [XmlAttribute, DefaultValue(false)]
    public bool DoublePages = false;
    /// <summary>
    /// Subtracted from the page count before the multiplicity test in IsValidNoOfPages.
    /// </summary>
    [XmlAttribute, DefaultValue(0)]
    public int PagesToIgnoreInMultiplicity = 0;
    [XmlAttribute]
    public int MaxHeight = 0;
    [XmlAttribute]
    public int MaxWidth = 0;
    /// <summary>
    /// When positive, SuggestNoOfPages uses this instead of the page structure, adding
    /// DefaultMaxNoOfAddablePages for the upper end.
    /// </summary>
    [XmlAttribute, DefaultValue(0)]
    public int DefaultMinNoOfPages = 0;
    [XmlAttribute, DefaultValue(0)]
    public int DefaultMaxNoOfAddablePages = 0;
    [XmlAttribute, DefaultValue(false)]
    public bool DefaultAcceptOnlyEvenPages = false;
    /// <summary>
    /// Upper bound that GetPageRange reports once any page is variable.
    /// </summary>
    [XmlAttribute, DefaultValue(999)]
    public int MaxNoOfPages = 999;
    [XmlAttribute, DefaultValue(false)]
    public bool CanChangeOrientation = false;
    [XmlAttribute, DefaultValue("")]
    public string OutputProfile = string.Empty;
    [XmlAttribute, DefaultValue(OutputProfileCompositionType.Server)]
    public OutputProfileCompositionType OutputProfileCompositionType = OutputProfileCompositionType.Server;
    [XmlAttribute, DefaultValue(false)]
    public bool AcceptCustomBackImages = false;
    [XmlAttribute, DefaultValue(false)]
    public bool AcceptCustomMasks = false;
    /// <summary>
    /// Serialized as child elements. Their order sets page positions in GetPageByPosition.
    /// </summary>
    public Page[] Pages = null;
  }

  /// <summary>
  /// One page slot in a template. A variable slot is repeated to reach the requested page count,
  /// and only slots with Auto images count toward image ranges.
  /// </summary>
  public class Page {
    [XmlAttribute, DefaultValue("")]
    public string PageTemplateId = string.Empty;
    [XmlAttribute, DefaultValue("")]
    public string PageTemplateGroup = string.Empty;
    [XmlAttribute, DefaultValue(true)]
    public bool CanChangePageTemplate = true;
    [XmlAttribute, DefaultValue("")]
    public string Name = string.Empty;
    [XmlAttribute, DefaultValue(false)]
    public bool Variable = false;
    [XmlAttribute, DefaultValue(PageImagesFillType.Auto)]
    public PageImagesFillType Images = PageImagesFillType.Auto;
  }
}
