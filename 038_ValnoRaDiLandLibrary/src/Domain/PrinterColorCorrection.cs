/*
 * Stores a per-printer color correction record: an optional destination color profile file plus
 * default image adjustments. A record is identified either by output profile type, serial number,
 * paper type and high density speed, or by a JSON dictionary of printer options. Static finders
 * look records up by that key, by the most specific options dictionary that does not contradict a
 * request, or by one that matches a request exactly. ApplyToFile rewrites an image file in place,
 * converting colors first and then running the commands from GetDefaultImageCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using System.Collections;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain {
    [DomainObjectAttribute("S_Config_PrinterColorCorrections_SingularName", "SerialNumber", "SerialNumber")]
    public class PrinterColorCorrection : DomainObject {
        public PrinterColorCorrection(Session session) : base(session) { }

        [DomainField("S_Views_PrintersStatus_Apply", DomainFieldType.Boolean)]
        [Exportable]
        public bool Apply {
            get { return GetPropertyValue<bool>("Apply"); }
            set { SetPropertyValue<bool>("Apply", value); }
        }

        /// <summary>
        /// File name that ApplyToFile looks up in the repository's ColorProfilesDirectory. A null
        /// value skips color conversion, and a name with no matching file skips it without error.
        /// </summary>
        [Exportable(FileInFolder="ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_ColorProfile", DomainFieldType.ColorProfile)]
        public string ColorProfile {
            get { return GetPropertyValue<string>("ColorProfile"); }
            set { SetPropertyValue<string>("ColorProfile", value); }
        }

        /// <summary>
        /// This and the other Default settings below feed GetDefaultImageCommands. A true flag adds
        /// its automatic effect, and an integer adds its effect only when it is not 0.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_DefaultAutoColor", DomainFieldType.Boolean)]
        [Exportable(Overwrite=false)]
        public bool DefaultAutoColor {
            get { return GetPropertyValue<bool>("DefaultAutoColor"); }
            set { SetPropertyValue<bool>("DefaultAutoColor", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultAutoContrast", DomainFieldType.Boolean)]
        [Exportable(Overwrite = false)]
        public bool DefaultAutoContrast {
            get { return GetPropertyValue<bool>("DefaultAutoContrast"); }
            set { SetPropertyValue<bool>("DefaultAutoContrast", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultAutoLevels", DomainFieldType.Boolean)]
        [Exportable(Overwrite = false)]
        public bool DefaultAutoLevels {
            get { return GetPropertyValue<bool>("DefaultAutoLevels"); }
            set { SetPropertyValue<bool>("DefaultAutoLevels", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultBlue", DomainFieldType.Integer)]
        [Exportable(Overwrite = false)]
        public int DefaultBlue {
            get { return GetPropertyValue<int>("DefaultBlue"); }
            set { SetPropertyValue<int>("DefaultBlue", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_DefaultBrightness", DomainFieldType.Integer)]
        public int DefaultBrightness {
            get { return GetPropertyValue<int>("DefaultBrightness"); }
            set { SetPropertyValue<int>("DefaultBrightness", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_DefaultContrast", DomainFieldType.Integer)]
        public int DefaultContrast {
            get { return GetPropertyValue<int>("DefaultContrast"); }
            set { SetPropertyValue<int>("DefaultContrast", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_DefaultGamma", DomainFieldType.Integer)]
        public int DefaultGamma {
            get { return GetPropertyValue<int>("DefaultGamma"); }
            set { SetPropertyValue<int>("DefaultGamma", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultGreen", DomainFieldType.Integer)]
        [Exportable(Overwrite=false)]
        public int DefaultGreen {
            get { return GetPropertyValue<int>("DefaultGreen"); }
            set { SetPropertyValue<int>("DefaultGreen", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultRed", DomainFieldType.Integer)]
        [Exportable(Overwrite=false)]
        public int DefaultRed {
            get { return GetPropertyValue<int>("DefaultRed"); }
            set { SetPropertyValue<int>("DefaultRed", value); }
        }

        [DomainField("S_Config_OutputProfiles_DefaultSaturation", DomainFieldType.Integer)]
        [Exportable(Overwrite=false)]
        public int DefaultSaturation {
            get { return GetPropertyValue<int>("DefaultSaturation"); }
            set { SetPropertyValue<int>("DefaultSaturation", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_DefaultSharpen", DomainFieldType.Integer)]
        public int DefaultSharpen {
            get { return GetPropertyValue<int>("DefaultSharpen"); }
            set { SetPropertyValue<int>("DefaultSharpen", value); }
        }

        /// <summary>
        /// Uses the options text when OptionsAsJson has content. Otherwise it builds the model, the
        /// serial number in parentheses and the localized paper type name; model P with serial 12
        /// gives "P (12) " followed by the paper text. " HighDensitySpeed" is appended when that
        /// flag is set.
        /// </summary>
        public string DisplayName {
            get {
                if(StringUtils.HasContent(OptionsAsJson)) {
                    return ListOfOptions;
                }
                string suffix = string.Format("{0} ({1}) {2}",Model,SerialNumber,LocManager.GetString(PaperType.GetStringValue()));
                if(HighDensitySpeed) {
                    suffix += " HighDensitySpeed";
                }
                return suffix;
            }
        }

        /// <summary>
        /// Last part of the key used by GetOrNullBy and GetOrCreateBy, so the same printer and
        /// paper can hold two records, one for each value of this flag.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_HighDensitySpeed", DomainFieldType.ReadOnlyString)]
        [Exportable(Comparable = true)]
        public bool HighDensitySpeed {
            get { return GetPropertyValue<bool>("HighDensitySpeed"); }
            set { SetPropertyValue<bool>("HighDensitySpeed", value); }
        }

        [DomainField("S_Texts_Parameters", DomainFieldType.ReadOnlyString)]
        public string ListOfOptions {
            get {
                // Known keys come first in this fixed order, then any other JSON keys in the order
                // the dictionary yields them. Keys listed here but absent from the JSON are
                // skipped. Each present key becomes a line made of its localized label, a colon
                // and the value text, and lines are joined by Environment.NewLine. JSON holding
                // Resolution and DeviceID therefore gives the DeviceID line first.
                var listOfOptions = new List<string>() { "DeviceID", "InstalledMediaSize", "SerialNumber", "PaperMediaType", "PaperType", "HighDensitySpeed","Resolution"};
                string displayName = string.Empty;
                var dict = CommonUtils.FromJsonToDictionary(OptionsAsJson);
                foreach(var key in dict) {
                    if(!listOfOptions.Contains(key.Key)) {
                        listOfOptions.Add(key.Key);
                    }
                }
                foreach(string option in listOfOptions) {
                    if(dict.ContainsKey(option)) {
                        if(StringUtils.HasContent(displayName)) {
                            displayName += Environment.NewLine;
                        }
                        displayName += LocManager.GetString("S_Views_PrintersStatus_" + option) + ": " + dict[option].ToString();
                    }
                }
                return displayName;
            }
        }

        [Exportable(Comparable=true)]
        [DomainField("S_Views_PrintersStatus_DeviceID", DomainFieldType.ReadOnlyString)]
        public string Model {
            get { return GetPropertyValue<string>("Model"); }
            set { SetPropertyValue<string>("Model", value); }
        }

        /// <summary>
        /// Primary sort key in GetOrNullByDictionaryToApply. This class never derives it from
        /// OptionsAsJson, so the ordering follows whatever value was stored.
        /// </summary>
        public int NumberOfOptions {
            get { return GetPropertyValue<int>("NumberOfOptions"); }
            set { SetPropertyValue<int>("NumberOfOptions", value); }
        }

        /// <summary>
        /// Size(-1) asks XPO for an unlimited-length column, since the whole options dictionary is
        /// stored here as JSON text.
        /// </summary>
        [Size(-1)]
        public string OptionsAsJson {
            get { return GetPropertyValue<string>("OptionsAsJson"); }
            set { SetPropertyValue<string>("OptionsAsJson", value); }
        }

        /// <summary>
        /// Every finder that takes a type filters on this value, so records of different output
        /// profile types never match each other there.
        /// </summary>
        public string OutputProfileType {
            get { return GetPropertyValue<string>("OutputProfileType"); }
            set { SetPropertyValue<string>("OutputProfileType", value); }
        }

        [Exportable(Comparable=true)]
        public PaperType PaperType {
            get { return GetPropertyValue<PaperType>("PaperType"); }
            set { SetPropertyValue<PaperType>("PaperType", value); }
        }

        [DomainField("S_Config_Products_ProductPaperType", DomainFieldType.ReadOnlyString)]
        public string PaperTypeName {
            get { return LocManager.GetString(PaperType.GetStringValue()); }
        }

        [DomainField("S_Views_PrintersStatus_SerialNumber", DomainFieldType.ReadOnlyString)]
        [Exportable(Comparable = true)]
        public string SerialNumber {
            get { return GetPropertyValue<string>("SerialNumber"); }
            set { SetPropertyValue<string>("SerialNumber", value); }
        }

        /// <summary>
        /// The new object is created in the given session but is not saved here; the caller commits
        /// it. Because the lookup uses InTransaction, a later call in the same transaction can find
        /// such an uncommitted object instead of creating a duplicate.
        /// </summary>
        public static PrinterColorCorrection GetOrCreateBy(Session session, string type, string serialNumber, PaperType paperType, bool highDensitySpeed) {
            var item = GetOrNullBy(session, type, serialNumber, paperType, highDensitySpeed);
            if (item == null) {
                item = new PrinterColorCorrection(session) {OutputProfileType = type, SerialNumber = serialNumber, PaperType = paperType, HighDensitySpeed = highDensitySpeed};
            }
            return item;
        }

        public static PrinterColorCorrection GetOrNullBy(Session session, string type, string serialNumber, PaperType paperType,bool highDensitySpeed) {
            // InTransaction makes XPO evaluate the criteria against objects created or changed in
            // the session but not yet committed, as well as against stored ones.
            return session.FindObject<PrinterColorCorrection>(PersistentCriteriaEvaluationBehavior.InTransaction, CriteriaOperator.Parse("OutputProfileType = ? AND SerialNumber = ? AND PaperType = ? AND HighDensitySpeed = ?", type, serialNumber, paperType, highDensitySpeed));
        }

        /// <summary>
        /// Returns the first record, in the order set below, that has Apply set, has options
        /// stored, and whose options do not contradict the request. A key is compared only when
        /// both sides have it, so extra keys on either side are ignored. Options PaperType Glossy
        /// and Resolution 300 match a request of PaperType Glossy and SerialNumber A1, but not a
        /// request of PaperType Matte. Returns null when nothing matches.
        /// </summary>
        public static PrinterColorCorrection GetOrNullByDictionaryToApply(Session session, string type, IDictionary<string, object> request) {
            //Get in descending order of number of options, so that the one with the most specific options comes first
            var list = new XPCollection<PrinterColorCorrection>(session).Where(x => x.OutputProfileType == type).OrderByDescending(x => x.NumberOfOptions).ThenByDescending(x => StringUtils.OrDefault(x.OptionsAsJson, "").Length).ToList();
            foreach (var item in list) {
                if (item.Apply && StringUtils.HasContent(item.OptionsAsJson)) {
                    var dict = CommonUtils.FromJsonToDictionary(item.OptionsAsJson);
                    //Verify that all values match. Ignore the ones not present
                    bool allMatch = true;
                    // Values are compared by their ToString text, so the number 300 and the string
                    // "300" count as equal.
                    foreach (KeyValuePair<string, object> kvp in request) {
                        if (dict.ContainsKey(kvp.Key) && dict[kvp.Key].ToString() != kvp.Value.ToString()) {
                            allMatch = false;
                            break;
                        }
                    }
                    //If it found a match, there is no need to continue
                    if (allMatch) {
                        return item;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Matches only when the stored options hold exactly the request's keys with equal ToString
        /// values: equal counts plus every request key found means the key sets are identical. For
        /// example, options A=1 do not match a request of A=1, B=2. Neither Apply nor
        /// OutputProfileType is checked, so the items passed in set the scope, and the first match
        /// in their order wins.
        /// </summary>
        public static PrinterColorCorrection GetOrNullByDictionaryExact(Session session, ICollection<PrinterColorCorrection> items, IDictionary<string, object> request) {
            foreach (var item in items) {
                if (StringUtils.HasContent(item.OptionsAsJson)) {
                    bool sameOptions = true;
                    var dict = CommonUtils.FromJsonToDictionary(item.OptionsAsJson);
                    //Verify that all values match.
                    if (dict.Count == request.Count) {
                        foreach (KeyValuePair<string, object> kvp in request) {
                            if (!dict.ContainsKey(kvp.Key) || dict[kvp.Key].ToString() != kvp.Value.ToString()) {
                                sameOptions = false;
                                break;
                            }
                        }
                        //If it found a match, there is no need to continue
                        if (sameOptions) {
                            return item;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Loads all records, keeps those of the given type in memory, and runs the exact
        /// comparison over them in collection order.
        /// </summary>
        public static PrinterColorCorrection GetOrNullByDictionaryExact(Session session, string type, IDictionary<string, object> request) {
            var list= new XPCollection<PrinterColorCorrection>(session).Where(x => x.OutputProfileType == type).ToList();
            return GetOrNullByDictionaryExact(session, list,request);
        }

        /// <summary>
        /// orderLine must carry an OutputProfileChannel with an OutputProfile, since both are
        /// dereferenced directly. The conversion from the profile's source color context to this
        /// record's color profile runs first, so the adjustments work on converted colors. Both
        /// steps write back to path using the channel's JPEG quality.
        /// </summary>
        public void ApplyToFile(string path, OrderLine orderLine) {
            OutputProfileChannel oPChannel = orderLine.OutputProfileChannel;
            OutputProfile oProfile = oPChannel.OutputProfile;
            if (ColorProfile != null) {
                //Get ColorProfile by the file name directly
                var colorProfileFile = DiLandRepository.Current.ColorProfilesDirectory.GetChildFile(ColorProfile);
                if (colorProfileFile.Exists) {
                    Uri uriOfDestColorContext = new Uri(colorProfileFile.FullName, UriKind.Absolute);
                    Uri uriOfCurrentSourceColorContext = oProfile.GetSourceColorContextUri();
                    ImagingUtils.ApplyColorProfile(path, uriOfCurrentSourceColorContext, uriOfDestColorContext, oPChannel.GetJpegQuality());
                }
            }
            var cmds = GetDefaultImageCommands();
            // When every flag is off and every value is 0, the list is empty and the image is not
            // reopened or re-encoded.
            if (cmds != null && cmds.Count > 0) {
                using (var image = ImagingUtils.OpenImage(path)) {
                    image.ApplyCommands(cmds);
                    image.Save(path, ImageFileFormat.Jpeg, oPChannel.GetJpegQuality());
                }
            }
        }

        /// <summary>
        /// Builds commands in a fixed order: AutoColor, AutoContrast and AutoLevel, then
        /// Brightness, Contrast, Saturation, Red, Green, Blue, Gamma and Sharpen. Integer settings
        /// are passed as the command value, negative ones included. AutoLevels on and Brightness
        /// 10, with everything else off or 0, gives AutoLevel followed by Brightness 10. Always
        /// returns a list, which may be empty.
        /// </summary>
        public ICollection<ImageCommand> GetDefaultImageCommands() {
            var cmds = new List<ImageCommand>();
            if (DefaultAutoColor) {
                cmds.Add(new ImageCommand(ImageEffect.AutoColor));
            }
            if (DefaultAutoContrast) {
                cmds.Add(new ImageCommand(ImageEffect.AutoContrast));
            }
            if (DefaultAutoLevels) {
                cmds.Add(new ImageCommand(ImageEffect.AutoLevel));
            }
            if (DefaultBrightness != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Brightness,DefaultBrightness));
            }
            if(DefaultContrast != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Contrast, DefaultContrast));
            }
            if (DefaultSaturation != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Saturation, DefaultSaturation));
            }
            if (DefaultRed != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Red, DefaultRed));
            }
            if (DefaultGreen != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Green, DefaultGreen));
            }
            if (DefaultBlue != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Blue, DefaultBlue));
            }
            if(DefaultGamma != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Gamma, DefaultGamma));
            }
            if(DefaultSharpen != 0) {
                cmds.Add(new ImageCommand(ImageEffect.Sharpen, DefaultSharpen));
            }
            return cmds;
        }

        /// <summary>
        /// When the options text has content, it replaces the model, serial, paper and speed
        /// entries. The entries appended after it are the same for both layouts.
        /// </summary>
        public override string GetFields() {
            string fields = string.Empty;
            if(StringUtils.HasContent(ListOfOptions)) {
                fields = "ListOfOptions";
            } else {
                fields = "Model+SerialNumber,PaperTypeName+HighDensitySpeed*";
            }
            return fields + ",Apply,ColorProfile,DefaultAutoColor+DefaultAutoContrast+DefaultAutoLevels,DefaultBrightness+DefaultContrast+DefaultSaturation,DefaultRed+DefaultGreen+DefaultBlue,DefaultGamma+DefaultSharpen";

        }
        /// <summary>
        /// The print tool gets exactly the layout that GetFields picks for this record.
        /// </summary>
        public override string GetPrintToolFields() {
            return GetFields();
        }
        
    }

}
