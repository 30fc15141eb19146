/*
 * Sends a payment request to the bank through the user's browser, as a hidden form that submits
 * itself. The bank's address comes from the request or, when that is empty, from the first row of
 * stp_GetActiveBankDetails. The posted fields are the request's set fields minus the secret ones,
 * then InterfaceType, then UPIIntent and MerchantKey when strUPIIntent is exactly "Y". A Signature
 * can follow, and the finished markup is added to the page's controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using FT.GenericBL;
using FT.PG.SendRequest;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.PG.DataSender
{
    /// <summary>Hands the user's browser on to the bank: a form that posts the request to the bank's address and submits itself.</summary>
    public class DataSender
    {
        public void SendDataToBank(string strInterfaceType, string strBankId, int nBankGroupId, BankRequest bankrequest, Page page, string strInterface, string strUPIIntent, string strMemberLoginId)
        {
            string strBankURL = bankrequest.BankURL;
            if (string.IsNullOrEmpty(strBankURL))
            {
                Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                strBankURL = Convert.ToString(oDB.ExecuteDataSet("stp_GetActiveBankDetails", strBankId).Tables[0].Rows[0]["sBankURL"]);
            }

            List<KeyValuePair<string, string>> lstFields = bankrequest.Fields().Where(f => !BankRequest.arrSecretFields.Contains(f.Key)).ToList();
            lstFields.Add(new KeyValuePair<string, string>("InterfaceType", strInterfaceType));
            if (strUPIIntent == "Y")
            {
                lstFields.Add(new KeyValuePair<string, string>("UPIIntent", strUPIIntent));
                lstFields.Add(new KeyValuePair<string, string>("MerchantKey", strMemberLoginId));
            }
            // ChecksumKey takes precedence over ATOMRequestHASHKey; when neither is set, no
            // Signature field is posted.
            string strKey = !string.IsNullOrEmpty(bankrequest.ChecksumKey) ? bankrequest.ChecksumKey : bankrequest.ATOMRequestHASHKey;
            if (!string.IsNullOrEmpty(strKey))
            {
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(strKey)))
                {
                    // Only the values are signed, in list order and without their names, so
                    // InterfaceType and the UPI fields are covered too; values A and B give "A|B",
                    // and the HMAC is posted as uppercase hex without dashes.
                    string strData = string.Join("|", lstFields.Select(f => f.Value));
                    lstFields.Add(new KeyValuePair<string, string>("Signature", BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(strData))).Replace("-", "")));
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<form name='BankForm' method='post' action='" + HttpUtility.HtmlAttributeEncode(strBankURL) + "'>");
            foreach (KeyValuePair<string, string> field in lstFields)
                sb.Append("<input type='hidden' name='" + HttpUtility.HtmlAttributeEncode(field.Key) + "' value='" + HttpUtility.HtmlAttributeEncode(field.Value) + "' />");
            sb.Append("</form><script language='javascript'>document.forms['BankForm'].submit();</script>");
            page.Controls.Add(new LiteralControl(sb.ToString()));
        }
    }
}
