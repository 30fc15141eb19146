/*
 * Bridges the member site to the shared code. One method decrypts stored passwords with the
 * configured key. The other records a bank's answer in the gateway database, logs it and builds
 * the HTML result page.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        /// <summary>Decrypts the member passwords stored in the gateway database.</summary>
        public static string Decrypting(string strText)
        {
            // The key text comes from the NETNET_ENCRYPTION_KEY appSetting and is hashed inside
            // DecryptTDES.
            return FT.TradingBL.CommonMethods.DecryptTDES(strText, ConfigManager.NETNET_ENCRYPTION_KEY);
        }

        /// <summary>Records the bank's answer on the request and returns the result page for the user.</summary>
        public static string ProcessBankResponse(string strPageName, string strBankId, NameValueCollection response, string strReferrer)
        {
            // Only the exact code "000" counts as success. A missing rescode reads as null and
            // counts as failure.
            bool bSuccess = response["rescode"] == "000";
            // The update runs before logging and page building, so a database error throws before
            // any page is returned.
            DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteScalar("stp_PGUpdateBankResponse", strBankId, response["TransactionId"], bSuccess ? "Y" : "N", response["rescode"], response["BlockTranNum"]);
            LogWriter.WriteLog(strPageName, "ProcessBankResponse", strBankId + " " + response["TransactionId"] + " " + response["rescode"], "PG");

            string strMessage = bSuccess ? "Your request has been processed successfully." : "Your request could not be processed: " + response["rescode"];
            // Every value from the bank or the caller is HTML-encoded before it is placed in the
            // page.
            return "<html><body><h3>" + HttpUtility.HtmlEncode(strBankId) + "</h3><p id='result'>" + HttpUtility.HtmlEncode(strMessage) + "</p>"
                + "<p>Reference number: " + HttpUtility.HtmlEncode(response["TransactionId"]) + "</p></body></html>";
        }
    }
}
