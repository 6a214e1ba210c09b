#region Using Directives

using System.Reflection;

#endregion

namespace ValnoRa.Base {
    #region Class AssemblyInformation

    /// <summary>
    /// Informationen, güledend vom Assembly
    /// </summary>
    public sealed class AssemblyInformation {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInformation"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public AssemblyInformation(Assembly assembly) {
            Title = ExtractInformation<AssemblyTitleAttribute>(assembly, attr => attr.Title);
            Description = ExtractInformation<AssemblyDescriptionAttribute>(assembly, attr => attr.Description);
            Company = ExtractInformation<AssemblyCompanyAttribute>(assembly, attr => attr.Company);
            Product = ExtractInformation<AssemblyProductAttribute>(assembly, attr => attr.Product);
            InformationalVersion = ExtractInformation<AssemblyInformationalVersionAttribute>(assembly, attr => attr.InformationalVersion);
            Copyright = ExtractInformation<AssemblyCopyrightAttribute>(assembly, attr => attr.Copyright);
            Trademark = ExtractInformation<AssemblyTrademarkAttribute>(assembly, attr => attr.Trademark);

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>The company.</value>
        public string Company { get; private set; }

        /// <summary>
        /// Gets the informational version.
        /// </summary>
        /// <value>The informational version.</value>
        public string InformationalVersion { get; private set; }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>The copyright.</value>
        public string Copyright { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>The product.</value>
        public string Product { get; private set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the trademark.
        /// </summary>
        /// <value>The trademark.</value>
        public string Trademark { get; private set; }

        #endregion

        #region Public functions

        /// <summary>
        /// Extracts the information.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="ReadInformationFunc">The read information func.</param>
        /// <returns></returns>
        public string ExtractInformation<T>(Assembly assembly, System.Func<T, string> ReadInformationFunc) {
            // A null assembly, a missing attribute and a null value from the reader all give an
            // empty string, so every property set in the constructor is non-null.
            if (assembly != null) {
                // Only attributes declared on this assembly are read; with several of type T, only
                // the first is used.
                var attributes = assembly.GetCustomAttributes(typeof(T), false);
                if (Utils.CollectionUtils.HasElements(attributes)) {
                    // The cast always holds because GetCustomAttributes was asked for type T.
                    return ReadInformationFunc(((T) attributes[0])) ?? string.Empty;
                }
            }
            return string.Empty;
        }

        #endregion
    }

    #endregion
}
