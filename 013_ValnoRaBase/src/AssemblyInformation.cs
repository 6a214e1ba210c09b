using System;
using System.Reflection;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base
{
    /// <summary>
    /// Contains information from the assembly attributes of the given assembly.
    /// </summary>
    public sealed class AssemblyInformation
    {
        #region Costruttore
        /// <summary>
        /// A null assembly leaves every property as an empty string, never null.
        /// </summary>
        public AssemblyInformation(Assembly assembly)
        {
            // Each attribute is read through the same helper, so a missing attribute gives an
            // empty string rather than null or an exception.
            Title = ExtractInformation<AssemblyTitleAttribute>(assembly, (AssemblyTitleAttribute attr) => attr.Title);
            Description = ExtractInformation<AssemblyDescriptionAttribute>(assembly, (AssemblyDescriptionAttribute attr) => attr.Description);
            Company = ExtractInformation<AssemblyCompanyAttribute>(assembly, (AssemblyCompanyAttribute attr) => attr.Company);
            Product = ExtractInformation<AssemblyProductAttribute>(assembly, (AssemblyProductAttribute attr) => attr.Product);
            InformationalVersion = ExtractInformation<AssemblyInformationalVersionAttribute>(assembly, (AssemblyInformationalVersionAttribute attr) => attr.InformationalVersion);
            Copyright = ExtractInformation<AssemblyCopyrightAttribute>(assembly, (AssemblyCopyrightAttribute attr) => attr.Copyright);
            Trademark = ExtractInformation<AssemblyTrademarkAttribute>(assembly, (AssemblyTrademarkAttribute attr) => attr.Trademark);
        }
        #endregion

        #region Proprietà
        /// <summary>
        /// Looks up the company attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the company attribute from the project's 
        /// properties menu option.
        /// </summary>
        /// <value>Assembly company.</value>
        public string Company { get; private set; }

        /// <summary>
        /// Looks up the informational version attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// Can set the value of the name attribute from the project's properties 
        /// menu option.
        /// </summary>
        /// <value>Assembly informational version.</value>
        public string InformationalVersion { get; private set; }

        /// <summary>
        /// Looks up the copyright attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the Copyright attribute from the project's 
        /// properties.
        /// </summary>
        /// <value>Assembly copyright.</value>
        public string Copyright { get; private set; }

        /// <summary>
        /// Looks up the description attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the Description attribute from the project's 
        /// properties.
        /// </summary>
        /// <value>Assembly description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Looks up the product attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the Product attribute from the project's 
        /// properties menu option.
        /// </summary>
        /// <value>Assembly product.</value>
        public string Product { get; private set; }

        /// <summary>
        /// Looks up the title attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the title attribute from the project's 
        /// properties menu option.
        /// </summary>
        /// <value>Assembly title.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Looks up the trademark attribute of the current assembly.
        /// If nothing is found, a blank string is returned.
        /// You can set the value of the Trademark attribute from the project's 
        /// properties menu option.
        /// </summary>
        /// <value>Assembly trademark.</value>
        public string Trademark { get; private set; }
        #endregion

        #region Metodi di istanza
        /// <summary>
        /// Looks up a specified assembly attribute of the current assembly.
        /// If nothing is found, <see cref="String.Empty"/> is returned.
        /// </summary>
        /// <typeparam name="T">Type of attribute to find.</typeparam>
        /// <param name="assembly">Assembly to inspect.</param>
        /// <param name="ReadInformationFunc">Function to read the desired value from the attribute.</param>
        /// <returns>Requested assembly attribute value.</returns>
        public string ExtractInformation<T>(Assembly assembly, Func<T, string> ReadInformationFunc)
        {
            if (assembly != null)
            {
                // inherit is false, but an assembly has no base to inherit from, so only
                // attributes declared on the assembly itself count.
                object[] attribs = assembly.GetCustomAttributes(typeof(T), false);
                // When an attribute appears more than once, only the first one returned is used. A
                // null value read from it becomes an empty string.
                if (CollectionUtils.HasElements(attribs)) return ReadInformationFunc((T) attribs[0]) ?? String.Empty;
            }
            return String.Empty;
        }
        #endregion
    }
}
