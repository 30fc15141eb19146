/*
 * Appends one line per call to a per-module, per-day file in the configured log folder, creating
 * the folder when needed.
 */
using System;
using System.IO;

namespace FT
{
    /// <summary>Appends time-stamped lines to the module's daily log file in the log folder from settings.</summary>
    public static class LogWriter
    {
        /// <summary>
        /// A single lock for the process, so appends from concurrent requests are not interleaved.
        /// </summary>
        private static readonly object objLock = new object();

        public static void WriteLog(string strPageName, string strMethodName, string strMessage, string strModule)
        {
            // Joins the method name and the message with a space and uses the three-argument
            // overload.
            WriteLog(strPageName, strMethodName + " " + strMessage, strModule);
        }

        public static void WriteLog(string strPageName, string strMessage, string strModule)
        {
            // Every failure is swallowed, including a missing folder setting or an I/O error, so
            // logging never throws to callers and the line is simply lost.
            try
            {
                string strFolder = ConfigManager.ResolvePath(ConfigManager.LOG_FOLDER_PATH);
                Directory.CreateDirectory(strFolder);
                // Module "PG" writes to "PG_yyyyMMdd.log", a new file each local day.
                string strFile = Path.Combine(strFolder, strModule + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (objLock)
                {
                    File.AppendAllText(strFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + strPageName + " " + strMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
