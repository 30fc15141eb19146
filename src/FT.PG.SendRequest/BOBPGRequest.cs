/*
 * Sends one hold or release request to the bank URL stored for the bank id and always tries to
 * record an outcome in the gateway database. The URL comes from the database, the request is a
 * form POST, and the JSON answer supplies the code, description and bank reference. The AXIS class
 * reuses the same path unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;

namespace FT.PG.SendRequest
{
    /// <summary>Sends a hold (2) or release (3) to BOB's lien address and records the bank's answer.</summary>
    public class BOBPGRequest
    {
        public void SendDataToBOBAndUpdatedinDB(string strBankId, string strTxnRefNo, string strClientId, string strGroupId, int nRequestType, string strAccountNo, double dblAmountInPaise, int nRetry, bool bIsRetry, string strAppId, string strLoginId)
        {
            Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
            // These defaults are what gets stored when the URL lookup, the POST or the JSON
            // parsing fails, so a failed call still leaves a row.
            string strCode = "999", strDesc = "No response from the bank", strBankRefNo = "";
            try
            {
                // Uses the first row of the procedure's first table. If there is no row, the code
                // throws and ends in the catch, which keeps the "999" default.
                string strUrl = Convert.ToString(oDB.ExecuteDataSet("stp_GetActiveBankDetails", strBankId).Tables[0].Rows[0]["sBankURL"]);
                NameValueCollection values = new NameValueCollection();
                values["TxnRefNo"] = strTxnRefNo;
                values["AccountNo"] = strAccountNo;
                // InvariantCulture keeps "." as the decimal separator whatever the server's
                // locale, so 12345.5 is sent as "12345.5".
                values["Amount"] = dblAmountInPaise.ToString(CultureInfo.InvariantCulture);
                values["RequestType"] = Convert.ToString(nRequestType);
                using (WebClient client = new WebClient())
                {
                    // The body is decoded as UTF-8 and must be one JSON object. A key that is
                    // absent reads as null rather than keeping its default.
                    JObject answer = JObject.Parse(Encoding.UTF8.GetString(client.UploadValues(strUrl, values)));
                    strCode = (string)answer["ResponseCode"];
                    strDesc = (string)answer["ResponseDesc"];
                    strBankRefNo = (string)answer["TxnRefNo"];
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("BOBPGRequest", "SendDataToBOBAndUpdatedinDB", ex.ToString(), "PG");
            }
            // This runs after both success and a caught failure. An exception here is not caught
            // and reaches the caller.
            oDB.ExecuteScalar("stp_PGInsertBOBResponse", strBankId, strTxnRefNo, strClientId, strGroupId, nRequestType, strCode, strDesc, strBankRefNo);
        }
    }

    /// <summary>AXIS's lien service takes the same request as BOB's.</summary>
    public class AXISPGRequest : BOBPGRequest
    {
        public void SendDataToAXISAndUpdatedinDB(string strBankId, string strTxnRefNo, string strClientId, string strGroupId, int nRequestType, string strAccountNo, double dblAmountInPaise, int nRetry, bool bIsRetry, string strAppId, string strLoginId, string strProductId)
        {
            // Passes every argument except the product id, so AXIS answers are stored through the
            // same procedure as BOB's.
            SendDataToBOBAndUpdatedinDB(strBankId, strTxnRefNo, strClientId, strGroupId, nRequestType, strAccountNo, dblAmountInPaise, nRetry, bIsRetry, strAppId, strLoginId);
        }
    }
}
