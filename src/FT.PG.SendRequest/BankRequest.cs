/*
 * Holds one payment request as settable properties and turns it into name and value pairs for
 * posting and logging. Fields reflects over the public properties, formats each value in invariant
 * form and skips empty values and the default char, so an unset Amount still appears as "0" while
 * unset char flags do not. arrSecretFields names the properties that callers filter out or mask.
 * The other methods derive bank-specific values: a client code kept as it is or Base64-encoded, an
 * IOB SHA-256 token, and a PNB lien-status XML query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace FT.PG.SendRequest
{
    /// <summary>A payment request to a bank, as the page fills it.</summary>
    public class BankRequest
    {
        /// <summary>The fields whose values are never posted to a bank nor written to a log.</summary>
        internal static readonly string[] arrSecretFields = { "MemberPassword", "ATOMRequestHASHKey", "ATOMResponseHASHKey", "ChecksumKey" };

        public string BankID { get; set; }
        public string BankGroupId { get; set; }
        public string AgencyId { get; set; }
        public string SubMerchantId { get; set; }
        public double Amount { get; set; }
        public double ServiceCharge { get; set; }
        /// <summary>
        /// Read-only and fixed, yet Fields still emits it, so every posted or logged request
        /// carries Currency=INR.
        /// </summary>
        public string Currency { get { return "INR"; } }
        public string DateTime { get; set; }
        public string BlockThirdParty { get; set; }
        public string Description { get; set; }
        public string ExpiryDate { get; set; }
        public string BlockExpiryDate { get; set; }
        public int TransactionId { get; set; }
        public string TransactionRefNo { get; set; }
        public string TransactionType { get; set; }
        public string ClientCodeEncryptionFlag { get; set; }
        public string AccountCustId { get; set; }
        /// <summary>
        /// An unset char holds '\0', which Fields leaves out, and the same holds for SuccessFlag
        /// and FailureFlag.
        /// </summary>
        public char FlagRepeat { get; set; }
        public char SuccessFlag { get; set; }
        public char FailureFlag { get; set; }
        public string Product { get; set; }
        public string ProductId { get; set; }
        public string AggregatorProductId { get; set; }
        public string PNBHoldRelease { get; set; }
        public string AppId { get; set; }
        public string ClientId { get; set; }
        public string ServerName { get; set; }
        public string UserPANNo { get; set; }
        public string CustomerName { get; set; }
        public string OTAC { get; set; }
        public string MemberLoginId { get; set; }
        public string MemberPassword { get; set; }
        public string ATOMRequestHASHKey { get; set; }
        public string ATOMResponseHASHKey { get; set; }
        public string ChecksumKey { get; set; }
        public string PGTraceNo { get; set; }
        public string MappedBankId { get; set; }
        public string TempTransactionId { get; set; }
        public string Token { get; set; }
        public string TransactionStage { get; set; }
        public string UPIID { get; set; }
        public string UPIOrderID { get; set; }
        public string FromCustomerId { get; set; }
        public string FromAccountNo { get; set; }
        public string ToAccountNo { get; set; }
        public string BankURL { get; set; }
        public string ReturnURL { get; set; }
        public string MerchantVPA { get; set; }
        public string UserMobileNo { get; set; }
        public string UserEmail { get; set; }
        public string UserGroupID { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BankAccNo { get; set; }
        public string BankIFSC { get; set; }
        public string INBRefNo { get; set; }
        public string EBankRefNo { get; set; }
        public string BrokerCode { get; set; }
        public string IOBTokenId { get; set; }
        public string CheckSum { get; set; }
        public string DPId { get; set; }

        /// <summary>The client code as ClientCodeEncryptionFlag says: "0" as it is, otherwise Base64.</summary>
        public string ClientCodeEncryption(string strClientId)
        {
            // Only the exact string "0" keeps the id as it is; null, empty or any other flag
            // encodes it, so "AB1" becomes "QUIx".
            if (ClientCodeEncryptionFlag == "0")
                return strClientId;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strClientId));
        }

        /// <summary>IOB's token: SHA-256 (hex) of merchant id, reference number and amount.</summary>
        public string GetIOBTokenId()
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Amount is always written with two decimals in invariant form, so AgencyId A,
                // reference R and amount 1500 hash the text "A|R|1500.00"; a null AgencyId or
                // reference leaves its slot empty before the bar.
                byte[] arrHash = sha.ComputeHash(Encoding.UTF8.GetBytes(AgencyId + "|" + TransactionRefNo + "|" + Amount.ToString("0.00", CultureInfo.InvariantCulture)));
                // BitConverter gives uppercase byte pairs joined by dashes, and removing the
                // dashes leaves 64 hex characters.
                return BitConverter.ToString(arrHash).Replace("-", "");
            }
        }

        /// <summary>The lien status query (merchant, account, client) posted to PNB's reconciliation address.</summary>
        public string FormXMLString(string strBankGroupId)
        {
            // Each value is XML-escaped, so a value with & or < cannot break the query, and a null
            // value gives an empty element.
            return "<LienStatusQuery><MerchantId>" + SecurityElement.Escape(AgencyId) + "</MerchantId><AccountNo>" + SecurityElement.Escape(FromAccountNo)
                + "</AccountNo><ClientId>" + SecurityElement.Escape(ClientId) + "</ClientId></LienStatusQuery>";
        }

        /// <summary>Every field that is set, by name, in invariant form.</summary>
        internal IEnumerable<KeyValuePair<string, string>> Fields()
        {
            // Reflection does not promise any property order, and that order decides both the
            // order of the posted fields and the text the sender signs.
            foreach (PropertyInfo property in typeof(BankRequest).GetProperties())
            {
                // Numbers do not depend on the server culture: Amount 12.5 becomes "12.5". A
                // default char becomes "\0", which the next line drops.
                string strValue = Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(strValue) && strValue != "\0")
                    yield return new KeyValuePair<string, string>(property.Name, strValue);
            }
        }
    }
}
