/*
 * Base class for receipt templates. GetContent loads the template text, lets a subclass fill in
 * its own data, substitutes the date, title, description, footer and currency tags, and returns
 * the finished text. Literal braces are escaped during processing so that tag values can be
 * inserted with string.Format. A Receipt.ini file next to the template is opened when the object
 * is built and is exposed to subclasses.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using ValnoRa.Common;

namespace ValnoRa.DiLand {
	/// <summary>
	/// Summary description for Receipt.
	/// </summary>
	public abstract class Receipt {
        private string path = String.Empty;

        private string title = String.Empty;
        private string descLine1 = String.Empty;
        private string descLine2 = String.Empty;
        private string footer = String.Empty;

        private Org.Mentalis.Files.IniReader ini = null;

        /// <summary>
        /// The path is the template file. Its folder is also where Receipt.ini is looked for.
        /// </summary>
        public Receipt(string path) {
            this.path = path;
            this.ini = GetIni(path);
        }

        private Org.Mentalis.Files.IniReader GetIni(string v) {
            string filePath = Path.Combine(Path.GetDirectoryName(v), "Receipt.ini");
            return new Org.Mentalis.Files.IniReader(filePath); 
        }

        protected Org.Mentalis.Files.IniReader Ini {
            get {
                return this.ini;
            }
        }

        protected abstract string DoGetContent(string content);

        /// <summary>
        /// Replaces every &lt;%name%spec&gt; tag with the value formatted by spec. The regex
        /// rewrites the tag into a "{0spec}" format item, and string.Format then fills it in. For
        /// example, "&lt;%data%:dd/MM/yy&gt;" becomes "{0:dd/MM/yy}", and "&lt;%titolo%&gt;"
        /// becomes "{0}". The input must already have its literal braces escaped, or string.Format
        /// will misread them.
        /// </summary>
        protected string ReplaceTag(string str, string tagName, object tagValue) {
            const string expr1 = @"<%{0}%(?<content>[^>]*)>";
            const string expr2 = @"{0${content}}";

            // String values are escaped as well, so braces inside a title or footer are not read
            // as format items.
            if (tagValue is string) tagValue = this.ReplaceSpecialChars((string)tagValue, false);

            string newExpr = System.Text.RegularExpressions.Regex.Replace(
                 str,
                 string.Format(expr1, tagName),
                 expr2
            );
            return string.Format(newExpr, tagValue);
        }

        /// <summary>
        /// Adds varValue to the number inside each &lt;nameN&gt; tag. For example, with varName "r"
        /// and varValue 3, "&lt;r12&gt;" becomes "15". If the same tag text appears more than once,
        /// the first match replaces every copy, and later matches find nothing left to replace.
        /// </summary>
        protected string ReplaceVar(string input, string varName, int varValue) {
            const string cpPattern = @"<{0}(?<content>\d*)>";

            foreach (Match match in Regex.Matches(input, String.Format(cpPattern, varName))) {
                if (match.Success) {
                    int value = Convert.ToInt32(match.Groups["content"].Value);
                    int newValue =  value + varValue;
                    input = input.Replace(match.Value, newValue.ToString());
                }
            }
            return input;
        }

        public string Title {
            get {
                return this.title;
            }
            set {
                this.title = value;
            }
        }

        public string DescLine1 {
            get {
                return this.descLine1;
            }
            set {
                this.descLine1 = value;
            }
        }

        public string DescLine2 {
            get {
                return this.descLine2;
            }
            set {
                this.descLine2 = value;
            }
        }

        public string Footer {
            get {
                return this.footer;
            }
            set {
                this.footer = value;
            }
        }

        /// <summary>
        /// Switches literal "{" and "}" to "^(" and "^)" and back again. Any "^(" or "^)" already
        /// in the template therefore comes out as a brace after the restore step.
        /// </summary>
        private string ReplaceSpecialChars(string content, bool restore) {
            if (!restore) {
                content = content.Replace("{", "^(");
                content = content.Replace("}", "^)");
            }
            else {
                content = content.Replace("^(", "{");
                content = content.Replace("^)", "}");
            }
            return content;
        }

        /// <summary>
        /// The order matters. Braces are escaped before any string.Format runs, DoGetContent sees
        /// the escaped text, and braces are restored only after the last tag has been replaced.
        /// </summary>
        public string GetContent() {
            //get file content
            string content = CommonHelper.GetFileContent(this.path);

            content = this.ReplaceSpecialChars(content, false);

            content = this.DoGetContent(content);

            //replace tags
            content = this.ReplaceTag(content, "data", DateTime.Now);

            content = this.ReplaceTag(content, "titolo", this.Title);
            content = this.ReplaceTag(content, "desc1", this.DescLine1);
            content = this.ReplaceTag(content, "desc2", this.DescLine2);
            content = this.ReplaceTag(content, "footer", this.Footer);
            
            // This tag becomes a single NUL character in the output.
            content = content.Replace("<%nul%>", "\0");
            content = content.Replace("<%eu%>", GetCurrencySymbol());
            content = content.Replace("<%eu_rtf%>", GetRtfCurrencySymbol());

            content = this.ReplaceSpecialChars(content, true);

            return content;
        }

        /// <summary>
        /// The euro sign is replaced by a fixed substitute character; every other culture symbol is
        /// returned as it is.
        /// </summary>
        protected string GetCurrencySymbol() {
            string currSign = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol;
            if (currSign == "€") return "Õ";
            return currSign;
        }

        /// <summary>
        /// For euro and pound, returns RTF \'hh hex escapes instead of the literal characters;
        /// other symbols are returned unchanged.
        /// </summary>
        protected string GetRtfCurrencySymbol() {
            string currSign = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol;
            if (currSign == "€") return @"\'80";
            if (currSign == "£") return @"\'a3";
            return currSign;
        }
    }
}
