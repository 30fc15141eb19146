/*
 * Reads the gateway's two connection strings and one comma-separated setting from the application
 * configuration, each time a property is read, with nothing cached.
 */
using System.Collections.Generic;
using System.Configuration;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        /// <summary>
        /// A missing "PG" or "WEBADMIN" entry makes the indexer return null, so these getters throw
        /// instead of returning null.
        /// </summary>
        public static string PG_CONN_STRING { get { return ConfigurationManager.ConnectionStrings["PG"].ConnectionString; } }
        public static string WEBADMIN_CONN_STRING { get { return ConfigurationManager.ConnectionStrings["WEBADMIN"].ConnectionString; } }

        /// <summary>The manager versions of the comma-separated setting, as keys.</summary>
        public static Dictionary<string, string> MANAGER_VERSION_INTEGRATED_10X_LIST
        {
            get
            {
                Dictionary<string, string> dicVersions = new Dictionary<string, string>();
                // A missing setting becomes an empty list. Blank items are skipped, and repeats
                // share one key: " 10.1, ,10.1" gives the single key "10.1".
                foreach (string strVersion in (ConfigurationManager.AppSettings["MANAGER_VERSION_INTEGRATED_10X_LIST"] ?? "").Split(','))
                {
                    if (strVersion.Trim() != "")
                        dicVersions[strVersion.Trim()] = strVersion.Trim();
                }
                return dicVersions;
            }
        }
    }
}
