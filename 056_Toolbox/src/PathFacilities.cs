/*
 * Resolves the folders and files of a Draveza installation from process environment variables and
 * a fixed binaries root. The constructor stores the root paths in a dictionary and derives the
 * subfolders from them. The getters return those entries or append per-service, per-operator or
 * file-name segments to them. ReplaceVariables expands %NAME% tokens against the same dictionary.
 * Nothing writes the dictionary after construction, so environment changes made later are not
 * picked up.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Toolbox
{
    public class PathFacilities
    {
        /// <summary>
        /// Holds the shared instance that Instance builds on its first read.
        /// </summary>
        private static PathFacilities m_self;

        /// <summary>
        /// Keys are the token names that ReplaceVariables matches between percent signs, and values
        /// are paths; the KISROOTDIR value is null when its variable is unset.
        /// </summary>
        private Dictionary<string, string> m_dicVariables;

        public static PathFacilities Instance
        {
            get
            {
                // The first read runs the constructor, so a missing environment variable throws
                // here; m_self then stays null and the next read tries again.
                if (m_self == null) m_self = new PathFacilities();
                return m_self;
            }
        }

        public PathFacilities()
        {
            m_dicVariables = new Dictionary<string, string>();
            // Path.Combine throws ArgumentNullException on null, so construction fails when
            // DravezaData or DravezaStaticConfigurations is unset. DravezaRootDir is never
            // combined, so it may be null.
            m_dicVariables["KISDATA"] = this.GetEnvironmentVariable("DravezaData");
            m_dicVariables["KISROOTDIR"] = this.GetEnvironmentVariable("DravezaRootDir");
            m_dicVariables["KISSTATICCONFIGURATIONS"] = this.GetEnvironmentVariable("DravezaStaticConfigurations");
            // Unlike the other roots, this one is a literal, so it stays the same on every
            // machine.
            m_dicVariables["KISBINARIES"] = @"C:\DravezaBinaries";

            // Derived entries read keys set above them, so each base key must be assigned before
            // any line that combines it. For example, with DravezaData=D:\Data, SERVICES becomes
            // D:\Data\Configuration\Services.
            m_dicVariables["DATABASE"] = Path.Combine(m_dicVariables["KISDATA"], "Database");
            m_dicVariables["STATICDATABASE"] = Path.Combine(m_dicVariables["KISSTATICCONFIGURATIONS"], "Database");
            m_dicVariables["CONFIGURATION"] = Path.Combine(m_dicVariables["KISDATA"], "Configuration");
            m_dicVariables["STATICCONFIGURATION"] = Path.Combine(m_dicVariables["KISSTATICCONFIGURATIONS"], "Configuration");
            m_dicVariables["ENVIRONMENT"] = Path.Combine(m_dicVariables["CONFIGURATION"], "Environment");
            m_dicVariables["SERVICES"] = Path.Combine(m_dicVariables["CONFIGURATION"], "Services");
            m_dicVariables["OPERATORS"] = Path.Combine(m_dicVariables["CONFIGURATION"], "Operators");
            m_dicVariables["IHMTECH"] = Path.Combine(m_dicVariables["CONFIGURATION"], "IhmTech");
            // Built from STATICCONFIGURATION, not CONFIGURATION, so it follows
            // DravezaStaticConfigurations rather than DravezaData.
            m_dicVariables["STATICSERVICES"] = Path.Combine(m_dicVariables["STATICCONFIGURATION"], "Services");
        }

        public String GetBinariesPath()
        {
            return m_dicVariables["KISBINARIES"];
        }

        public String GetDravezaDataPath()
        {
            return m_dicVariables["KISDATA"];
        }

        public String GetDatabasePath()
        {
            return m_dicVariables["DATABASE"];
        }

        public String GetStaticDatabasePath()
        {
            return m_dicVariables["STATICDATABASE"];
        }

        public String GetIhmTechConfigurationPath()
        {
            return m_dicVariables["IHMTECH"];
        }

        public String GetIhmTechConfigurationFile()
        {
            // IhmTech settings live in one Configuration.xml inside the IHMTECH folder.
            return Path.Combine(m_dicVariables["IHMTECH"], "Configuration.xml");
        }

        public String GetServiceConfigurationPath(String sServiceName)
        {
            // Path.Combine returns a rooted sServiceName unchanged and drops the SERVICES prefix,
            // so callers should pass a plain folder name.
            return Path.Combine(m_dicVariables["SERVICES"], sServiceName);
        }

        public String GetStaticServiceConfigurationPath(String sServiceName)
        {
            return Path.Combine(m_dicVariables["STATICSERVICES"], sServiceName);
        }

        public String GetServiceConfigurationFile(String sServiceName)
        {
            // With DravezaData=D:\Data and service Alarm, this gives
            // D:\Data\Configuration\Services\Alarm\Configuration.xml.
            return Path.Combine(this.GetServiceConfigurationPath(sServiceName), "Configuration.xml");
        }

        public String GetServiceBinariesPath(String sServiceName)
        {
            // Built from the fixed binaries root, independent of any environment variable:
            // C:\DravezaBinaries\Project\Services\<name>\bin.
            String sTmp = Path.Combine(m_dicVariables["KISBINARIES"], "Project");
            String sTmp1 = Path.Combine(sTmp, "Services");
            sTmp1 = Path.Combine(sTmp1, sServiceName);
            return Path.Combine(sTmp1, "bin");
        }

        public String GetServiceGUIConfigurationPath(String sServiceName)
        {
            // The ServiceGUI segment contains a literal backslash, so Alarm yields
            // ...\Configuration\Services\ServiceGUI\Alarm whatever the platform's separator is.
            return Path.Combine(m_dicVariables["SERVICES"], "ServiceGUI\\" + sServiceName);
        }

        public String GetServiceGUIConfigurationFile(String sServiceName)
        {
            return Path.Combine(this.GetServiceGUIConfigurationPath(sServiceName), "Configuration.xml");
        }

        public String GetProjectEnvironmentFile()
        {
            return Path.Combine(m_dicVariables["ENVIRONMENT"], "Environment.xml");
        }

        public String GetProjectCMSUpdaterFile()
        {
            return Path.Combine(m_dicVariables["ENVIRONMENT"], "CMSUpdater.xml");
        }

        public String GetProjectEnvironmentPath()
        {
            return m_dicVariables["ENVIRONMENT"];
        }

        public String GetOperatorCommonPath()
        {
            return Path.Combine(m_dicVariables["OPERATORS"], "Common");
        }

        public String GetOperatorsPath()
        {
            return m_dicVariables["OPERATORS"];
        }

        public String GetOperatorConfigurationPath(String sOperatorId, String sOperatorConfiguration)
        {
            // With operator Op1 and configuration Night, this gives
            // ...\Configuration\Operators\Op1\Configurations\Night, which extends the folder that
            // GetOperatorPath returns.
            String sTmp = Path.Combine(m_dicVariables["OPERATORS"], sOperatorId);
            sTmp = Path.Combine(sTmp, "Configurations");
            sTmp = Path.Combine(sTmp, sOperatorConfiguration);
            return sTmp;
        }

        public String GetOperatorPath(String sOperatorId)
        {
            // This returns the operator's Configurations subfolder, not the operator folder
            // itself.
            String sTmp = Path.Combine(m_dicVariables["OPERATORS"], sOperatorId);
            sTmp = Path.Combine(sTmp, "Configurations");
            return sTmp;
        }

        private String GetEnvironmentVariable(String sVariable)
        {
            // This returns null when the variable is not defined for the process, and the
            // constructor's Path.Combine calls rely on that value.
            return Environment.GetEnvironmentVariable(sVariable);
        }

        public String ReplaceVariables(String sPath)
        {
            // Each key is replaced wherever it appears, and matching is case-sensitive. With
            // DravezaData=D:\Data, "%SERVICES%\Alarm" becomes
            // D:\Data\Configuration\Services\Alarm. Tokens that match no key are left unchanged,
            // and a null sPath throws.
            foreach (String sVariable in m_dicVariables.Keys)
            {
                // String.Replace with a null replacement removes the token, so %KISROOTDIR%
                // disappears when DravezaRootDir is unset.
                sPath = sPath.Replace("%" + sVariable + "%", m_dicVariables[sVariable]);
            }
            return sPath;
        }
    }
}
