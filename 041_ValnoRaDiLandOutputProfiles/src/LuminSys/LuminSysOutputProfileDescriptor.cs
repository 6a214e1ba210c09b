/*
 * Describes the LuminSys output profile to the host: a fixed id and name, the editable
 * profile-level and product-level properties, and a factory that builds LuminSysOutputProfile. The
 * property keys are the ones the profile reads: LabCode, WebPortal and FolderExt when it is built,
 * and Article, CoverArticle, AddablePageArticle and FolderExt from each order line's product
 * profile during export.
 */
using System;
using System.Collections;

using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.LuminSys
{
    public class LuminSysOutputProfileDescriptor : OutputProfileDescriptor
    {
        /// <summary>
        /// GetLuminSysOrderType compares a template's OutputProfile, ignoring case, against the
        /// UniqueId of the first order line's descriptor.
        /// </summary>
        public override string UniqueId
        {
            get { return "f68ae151-6b00-462a-84c4-f06c9454ca4e"; }
        }

        public override string Name
        {
            get { return "LuminSys"; }
        }

        public override ProfilePropertyInfo[] GetCustomProperties()
        {
            return new ProfilePropertyInfo[] {
                new ProfilePropertyInfo("LabCode", "Codice laboratorio", String.Empty, true, ProfilePropertyType.String),
                new ProfilePropertyInfo("WebPortal", "Webportal", String.Empty, true, ProfilePropertyType.String),
                new ProfilePropertyInfo("FolderExt", "Estensione cartella sul server", "COR",false, ProfilePropertyType.String)
            };
        }

        /// <summary>
        /// The product-level FolderExt defaults to empty here, while the profile-level one defaults
        /// to "COR".
        /// </summary>
        public override ProfilePropertyInfo[] GetProductCustomProperties()
        {
            return new ProfilePropertyInfo[] {
                new ProfilePropertyInfo("Article", "Codice esterno", string.Empty, true, ProfilePropertyType.String),
                new ProfilePropertyInfo("CoverArticle", "Codice copertina", string.Empty, false, ProfilePropertyType.String),
                new ProfilePropertyInfo("AddablePageArticle", "Codice pagina aggiuntiva", string.Empty, false, ProfilePropertyType.String),
                new ProfilePropertyInfo("FolderExt", "Estensione cartella sul server", string.Empty,false, ProfilePropertyType.String)
            };
        }

        public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
        {
            return new LuminSysOutputProfile(name, customProperties);
        }
    }
}
