#region Using Directives

using System;
using System.Windows.Markup;
using static ValnoRa.Base.Lang;

#endregion

namespace ValnoRa.Base {
    #region Class TranslateStringExtension

    /// <summary>
    /// Represents a strings translator extension.
    /// </summary>
    public class TranslateStringExtension : MarkupExtension {
        #region Properties

        /// <summary>
        /// A string to translate.
        /// </summary>
        public string S { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslateStringExtension"/> class.
        /// </summary>
        public TranslateStringExtension() {}

        #endregion

        #region Methods

        /// <summary>
        /// Returns translation for the specified string, handled by LocManager
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <returns>Translated string equivalent value.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider) {
            // S goes to LocManager unchanged and is null if it was never set. The string is
            // produced once when the markup is loaded and is not a binding, so it does not follow
            // later changes.
            return LocManager.GetString(S);
        }

        #endregion
    }

    #endregion
}
