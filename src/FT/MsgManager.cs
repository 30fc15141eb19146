/*
 * Looks up a message text by code through a database procedure, turning any failure into an empty
 * string.
 */
using System;
using FT.GenericBL;

namespace FT
{
    public static class MsgManager
    {
        /// <summary>The message text for a code from the gateway database; empty when none.</summary>
        public static string GetMsgCodeValue(string strMsgCode)
        {
            try
            {
                object objValue = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteScalar("stp_PGGetMsgCodeValue", strMsgCode);
                // Both null and DBNull convert to an empty string, so "no row" and "no value" look
                // the same to callers.
                return Convert.ToString(objValue);
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged, without the stack trace.
                LogWriter.WriteLog("MsgManager", "GetMsgCodeValue", ex.Message, "PG");
                return string.Empty;
            }
        }
    }
}
