/*
 * Exposes site settings as read-through properties that fetch the appSetting on each access,
 * returning null when a key is missing. It also resolves configured folders against the
 * application's base directory.
 */
using System;
using System.Configuration;
using System.IO;

namespace FT
{
    /// <summary>The site's settings: each property is the appSetting of the same name.</summary>
    public static class ConfigManager
    {
        public static string WAVE_API_KEY { get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; } }
        public static string XPLAZA_ACTIVE_STATUS { get { return ConfigurationManager.AppSettings["XPLAZA_ACTIVE_STATUS"]; } }
        public static string PG_TRANNO_PREDECESSOR { get { return ConfigurationManager.AppSettings["PG_TRANNO_PREDECESSOR"]; } }
        public static string PG_ATOMPGTransactionType { get { return ConfigurationManager.AppSettings["PG_ATOMPGTransactionType"]; } }
        public static string INTEGRATED_MANAGER_B2 { get { return ConfigurationManager.AppSettings["INTEGRATED_MANAGER_B2"]; } }
        public static string RMS_ACTIVE_STATUS { get { return ConfigurationManager.AppSettings["RMS_ACTIVE_STATUS"]; } }
        public static string LOG_FOLDER_PATH { get { return ConfigurationManager.AppSettings["LOG_FOLDER_PATH"]; } }
        public static string RMS_MSMQ_PATH { get { return ConfigurationManager.AppSettings["RMS_MSMQ_PATH"]; } }
        public static string NETNET_ENCRYPTION_KEY { get { return ConfigurationManager.AppSettings["NETNET_ENCRYPTION_KEY"]; } }

        /// <summary>A folder from settings, relative to the site's root unless rooted.</summary>
        public static string ResolvePath(string strPath)
        {
            // Path.Combine returns strPath unchanged when it is rooted. GetFullPath then
            // normalises "..": "Logs" under base "C:\site\" gives "C:\site\Logs". A null strPath
            // throws.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath));
        }
    }
}
