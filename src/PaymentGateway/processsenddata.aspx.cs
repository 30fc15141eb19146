/*
 * Takes a payment-gateway request, turns it into a BankRequest for the chosen bank and hands it on
 * to that bank. Page_Load reads the parameters from an encoded enct query value, the posted form
 * or the query string. It checks the user, session, amount and bank account, then fills
 * bank-specific fields: product names, HOLD or RELEASE codes, merchant credentials, an ATOM token
 * or a Razorpay order. It writes periodicity, funds-allocation and bank-request rows to the PG
 * database, and for RELEASE requests it first checks balances and withdraws the funds. The request
 * then goes to DataSender, or for BOB and AXISHOLD it is sent directly and the stored result is
 * polled. Helpers share the objUser field and the balance fields, and GetBalanceAmount must run
 * before GetCashDepositFundsView because it sets the periodicity that method filters on.
 */
#region NameSpaces

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using FT.GenericBL;
using WEBBL;
using NetNetSL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using FT;
using FT.Constant;
using GenericDBManipulation;
using System.Xml;
using PGRMS;
using FT.PG.SendRequest;
using System.Net.NetworkInformation;
using FT.PG.PaymentGatewayLog;
using FT.PG.DataSender;
using System.Net.Mail;
using Razorpay.Api;
using Newtonsoft.Json;

#endregion

namespace FT.PaymentGateway
{
    public partial class ProcessSendData : FT.BasePageUI, System.Web.SessionState.IRequiresSessionState
    {
        #region Variable Declaration

        /// <summary>
        /// Bank identifier from the request. Most branches compare it after ToUpper().Trim(), but
        /// the CBIHOLD query check, the PNBHOLD credential branch, the RELEASE list and the
        /// BOB/AXISHOLD dispatch compare the value exactly as received, so those branches only
        /// match an upper-case, unpadded value.
        /// </summary>
        private string strBankId;
        private string strMerchantId;
        private string strBankGroupId;
        /// <summary>
        /// Parsed from the Amount parameter with double.Parse. Page_Load refuses anything that is
        /// not greater than zero before any database work starts.
        /// </summary>
        private double dblAmount;
        private string strProductId;
        /// <summary>
        /// Starts each request as "EPI" and becomes "S2S" only for HDFCS2S. It picks the unique-id
        /// type in GetTransactionRefNo (12 for EPI, 9 otherwise), is written to the request log,
        /// and is the first value stored by stp_InsertBankRequest.
        /// </summary>
        private string strInterfaceType;
        private string strClientId;
        private string strUserGroupID;
        /// <summary>
        /// Stays 0 for every bank except HDFCS2S, where it becomes 1 for a HOLD request and 2 for
        /// anything else, and is copied into bankrequest.TransactionId.
        /// </summary>
        private int iTransactionId;
        private string strProductName;
        private string strManagerId;
        private string strProduct;
        private string strBankAcctNo;
        private string strBlockThirdParty;
        /// <summary>
        /// Connection string of the user's Odin database, read from objUser.UserInfo.OMConString
        /// after the user is resolved. It is passed to the fund-withdrawal class and used for the
        /// UCOHOLDSYNC DP lookup.
        /// </summary>
        string strOdinConnection;
        string strPGConnection;
        string strWAConnection;
        DataSet dsGetBrokerAccountDetails = null;
        /// <summary>
        /// Rows from stp_GetMappedPGPeriodicity for the product. Page_Load stops if there are none,
        /// and later inserts one stp_InsertAdminPeriodicityDetails row per entry under the
        /// transaction reference number.
        /// </summary>
        DataSet dsMappedPeriodicity = null;
        /// <summary>
        /// Value of the PNBHoldRelease parameter, read only for PNBHOLD. It decides the AppId and
        /// Description there and whether the RELEASE balance checks run.
        /// </summary>
        private string strPNBHoldRelease = "";
        /// <summary>
        /// Product code used for the release-amount query and the withdrawal call. It stays "1"
        /// unless the product id is 7 or 8 in the product-name branches, and a value of "1" also
        /// makes the withdrawal result be confirmed through CheckResponse.
        /// </summary>
        private string strProductCode = "1";
        private string strMemberLoginId = "";
        private string strMemberPassword = "";
        string strBrokerCode = string.Empty;
        string strAccNoCustId = string.Empty;
        string strMappedBankId = string.Empty;
        string strHoldRelease = string.Empty;
        string strINGResponse = string.Empty;
        /// <summary>
        /// Razorpay key and secret read from the bank product mapping. The secret is decrypted,
        /// both are kept in session for later pages, and each falls back to the configured key or
        /// secret when empty.
        /// </summary>
        private string strRazorPayMemberLoginId = string.Empty;
        private string strRazorPayMemberPassword = string.Empty;
        private string strINGHoldRelease = string.Empty;
        /// <summary>
        /// Filled from the UPIID parameter only for the five UPI bank ids, and left empty for every
        /// other bank.
        /// </summary>
        string strUPIID = string.Empty;
        string strUPIIntent = string.Empty;
        string strRef = string.Empty;
        string strSessionId = string.Empty;

        /// <summary>
        /// User resolved for this request, taken from the session or built from the request values.
        /// Each helper reloads it from the session when it is still null, so they can also be
        /// called outside Page_Load.
        /// </summary>
        FT.TradingBL.User objUser;

        /// <summary>
        /// Periodicity whose funds-view balance was the smallest, set by GetBalanceAmount.
        /// GetCashDepositFundsView filters market segments by it, so GetBalanceAmount must run
        /// first.
        /// </summary>
        long intPeriodicityToReleaseFrom = 0;

        /// <summary>
        /// Cash Deposit amount from the advanced funds view, filled by GetCashDepositFundsView. For
        /// BOB releases it is taken off the available balance.
        /// </summary>
        double dblCashDeposit = 0;
        /// <summary>
        /// Release amount uploaded today, filled by GetTodaysReleasableAmount. For BOB releases it
        /// is added back to the available balance, and it stays 0 when the query fails.
        /// </summary>
        double dblTodaysReleasableAmount = 0;
        #endregion

        #region Page_Events

        /// <summary>
        /// Switches off every kind of caching, so a refresh or back navigation asks the server
        /// again instead of replaying a cached gateway hand-off.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Page.Response.Cache.SetNoStore();
            // Expiry one day in the past, together with Expires = 0, marks the response as already
            // stale for clients that read only those headers.
            Page.Response.ExpiresAbsolute = System.DateTime.Now.AddDays(-1);
            Page.Response.Expires = 0;
            Response.CacheControl = "no-cache";
        }


        #endregion

        #region CustomEvent_Handling

        /// <summary>
        /// Page_Load Event 
        /// </summary>
        /// <param name="sender">Object that raises the event</param>
        /// <param name="e">EventArgs is a base class that represents an Event</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both connection strings are read before parsing so the finally block can always
            // close df, even when parsing fails.
            strPGConnection = GenericConfigManager.PG_CONN_STRING;
            strWAConnection = GenericConfigManager.WEBADMIN_CONN_STRING;
            // df is the PG-database fetcher shared by most steps of Page_Load. The code treats a
            // nonzero nRecordCount from its calls as a failure, with stErrMsg holding the message.
            GenericDBManipulation.DataFetcher df = new GenericDBManipulation.DataFetcher(strPGConnection);
            try
            {
                // Starts empty, so an unknown Mode or a failed decode leaves no parameters. The
                // Amount parse then throws and the outer catch sends the user to Error.aspx.
                NameValueCollection isRequest = new NameValueCollection();

                FT.LogWriter.WriteLog("ProcessSendData.aspx", "001-00-612063 Page_Load Start ", "", "PG");
                //EncryptedRequest, Mode
                string strRecievedString = string.Empty;
                // An enct value takes priority over the form and the query string, and Mode says
                // how it is encoded.
                if (Request.QueryString["enct"] != null)
                {
                    string strMode = Convert.ToString(Request.QueryString["Mode"]); //1-INNETNET, 2-WAVE encryption mode
                    string strEncRequest = Convert.ToString(Request.QueryString["enct"]);
                    byte[] arrBytes = null;
                    if (strMode == "1")
                    {
                        //encrypted, encoding it into base 64 
                        try
                        {
                            // A value that is not valid Base64 is swallowed here, leaving arrBytes
                            // null and the parsed collection empty.
                            arrBytes = System.Convert.FromBase64String(System.Convert.ToString(Request.QueryString["enct"]));
                        }
                        catch { }
                        if (arrBytes != null)
                        {
                            // The decoded bytes are read as ASCII and parsed as a query string,
                            // for example "BankID=X&Amount=10" yields BankID and Amount entries.
                            strRecievedString = (System.Text.Encoding.ASCII.GetString(arrBytes));
                        }
                        isRequest = HttpUtility.ParseQueryString(strRecievedString);
                    }
                    else if (strMode == "2")
                    {
                        //encrypted using TDES, decrypting
                        isRequest = HttpUtility.ParseQueryString(FT.TradingBL.CommonMethods.DecryptTDES(strEncRequest, ConfigManager.WAVE_API_KEY));
                    }
                }
                else
                {
                    // A posted form wins over query-string values; the query string is used only
                    // when nothing was posted.
                    if (Request.Form != null && Request.Form.Count > 0)
                    {
                        isRequest = Request.Form;
                    }
                    else
                    {
                        isRequest = Request.QueryString;
                    }
                }

                // Logs the collection's own ToString output, which for the request and parsed
                // collections is the key=value& text.
                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "Request: " + string.Join("|", new object[] { isRequest }), "PG");
                #region "Retrieiving Values From Request"
                strBankId = isRequest["BankID"];
                strMerchantId = isRequest["AgencyID"];
                // Commas in the agency id become spaces, so "A,B" is stored as "A B". A missing
                // AgencyID throws here and ends up in the outer catch.
                strMerchantId = strMerchantId.Replace(",", " ");
                strBankGroupId = isRequest["BankGroupId"];
                // double.Parse follows the current culture. A missing or non-numeric Amount
                // throws, and the outer catch logs it and redirects to Error.aspx.
                dblAmount = double.Parse(isRequest["Amount"]);
                strProductId = isRequest["ProductId"];
                strInterfaceType = "EPI";
                strClientId = isRequest["UserID"];
                strUserGroupID = isRequest["UserGroupID"];

                iTransactionId = 0;
                
                strProduct = isRequest["Product"];
                strManagerId = isRequest["ManagerId"];
                strProductName = isRequest["ProductName"];
                strBankAcctNo = isRequest["BankAcctNo"];
                strBlockThirdParty = isRequest["BlockThirdParty"];
                strBrokerCode = isRequest["BankBrokerCode"];
                strAccNoCustId = isRequest["AccCustid"];
                strMappedBankId = isRequest["MappedBankId"];
                strHoldRelease = isRequest["HoldRelease"];
                strUPIIntent = isRequest["UPI_Intent"];
                // Only these five UPI bank ids carry a UPIID (payer address). Other banks leave
                // strUPIID empty, which is what stp_InsertBankRequest then stores.
                if (strBankId == "UPIATOM" || strBankId == "UPIHDFC" || strBankId == "UPIRAZORPAY" || strBankId == "UPIPAYTM" || strBankId == "UPIPAYU")
                {
                    strUPIID = isRequest["UPIID"];
                } 
                strRef = isRequest["Ref"];
                // The Id parameter is the session id checked against
                // WEBBL.DataFetcher.CheckSession further down.
                strSessionId = isRequest["Id"];
               
                // The client id goes into session before it is validated, so a later page sees
                // whatever UserID arrived.
                Session["UserID"] = strClientId;
                #endregion

                strPGConnection = GenericConfigManager.PG_CONN_STRING;
                strWAConnection = GenericConfigManager.WEBADMIN_CONN_STRING;

                try
                {
                    // Response.End raises ThreadAbortException. The empty catch blocks swallow it
                    // and the runtime raises it again at the end of each catch, so only the
                    // finally block runs after this.
                    if (strClientId == null || strClientId.Trim() == "")
                    {
                        Response.Write("<script language=javascript>alert('Your session is expired'); </script>");
                        Response.Write("<script language=javascript>window.close();</script>");
                        Response.End();
                    }

                    // Written as !(x > 0) so NaN is refused along with zero and negative amounts.
                    if (!(dblAmount > 0))
                    {
                        Response.Write("<script language=javascript>alert('Invalid Amount'); </script>");
                        Response.Write("<script language=javascript>window.close();</script>");
                        Response.End();
                    }

                    // The raw query string is logged only for the WAVE product, as an extra trace
                    // for requests coming from that product.
                    if (!string.IsNullOrEmpty(strProduct) && strProduct.Trim() == "WAVE" && Request.QueryString != null && Request.QueryString.Count > 0)
                    {
                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load - Request.QueryString", Convert.ToString(Request.QueryString), "PG");
                    }

                        // Defaults shared by all banks: no service charge, Description "-", no
                        // expiry, and a block expiry one day ahead. Bank branches below override
                        // these.
                        BankRequest bankrequest = new BankRequest();
                    bankrequest.BankID = strBankId.Trim();
                    bankrequest.AgencyId = strMerchantId;
                    bankrequest.Amount = dblAmount;
                    bankrequest.ServiceCharge = 0;
                    // The slashes are quoted so they stay literal '/' whatever the culture's date
                    // separator is.
                    bankrequest.DateTime = System.DateTime.Now.ToString("dd'/'MM'/'yyyy HH:mm:ss");
                    bankrequest.BlockThirdParty = strBlockThirdParty;
                    bankrequest.Description = "-";
                    bankrequest.ExpiryDate = string.Empty;
                    bankrequest.TransactionId = iTransactionId;
                    bankrequest.BlockExpiryDate = System.DateTime.Now.AddDays(1).ToString("dd'/'MM'/'yyyy");
                    // ATOMPG and ATOMPGDC always use client-code encryption flag "2". Every other
                    // bank takes the configured flag, and ClientCodeEncryption uses it when
                    // building the ATOM client code.
                    if (strBankId.ToUpper().Trim() == "ATOMPG" || strBankId.ToUpper().Trim() == "ATOMPGDC")
                    {
                        bankrequest.ClientCodeEncryptionFlag = "2";
                    }
                    else
                    {
                        bankrequest.ClientCodeEncryptionFlag = PGConfigManager.PG_CLIENTCODE_ENCRYPTION_FLAG;
                    }
                    bankrequest.BankGroupId = strBankGroupId;

                    // The logged-in user from session is used when present. Otherwise a user is
                    // built from the request's UserID, UserGroupID, ProductId and Ref and stored
                    // as NetNetUser for the helpers and later pages.
                    objUser = SessionManager.GetLoggedinUser;
                    bool bUserFromRequest = objUser == null;

                    if (objUser == null)
                    {
                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load - Ref", "Ref " + strRef + " UserId " + strClientId, "PG");
                        objUser = new FT.TradingBL.User(strClientId, strUserGroupID, true, true, strProductId, strRef);
                        try
                        {
                            // The old NetNetUser entry is removed inside its own try so a failing
                            // removal cannot stop the new user from being stored.
                            SessionManager.RemoveSession("NetNetUser");
                        }
                        catch { }
                        SessionManager.AddSession("NetNetUser", objUser);
                    }

                    #region NetNet - Session Check

                    // a user taken from the request's values, not from this session, must come with a live session id
                    if (bUserFromRequest || !string.IsNullOrWhiteSpace(strSessionId))
                    {
                        // On a failed check the just-stored user is removed before the page alerts
                        // and ends, so the rejected user stays out of session.
                        WebGenericResponse objResponse = WEBBL.DataFetcher.CheckSession(strSessionId, objUser.UserInfo.TemplateId, false, Constants.RequestProduct.PaymentGateway, "");
                        if (!objResponse.ResponseStatus)
                        {
                            SessionManager.RemoveSession("NetNetUser");
                            Response.Write("<script language=javascript>alert('Invalid Session'); </script>");
                            Response.Write("<script language=javascript>window.close();</script>");
                            Response.End();
                        }
                    }

                    #endregion

                    #region Bank Account No Check

                    // When both BankAcctNo and Ref are blank this block is skipped, strBankAcctNo
                    // stays blank and the check below refuses the request.
                    if (!string.IsNullOrWhiteSpace(strBankAcctNo) || !string.IsNullOrWhiteSpace(strRef))
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(strBankAcctNo))
                            {
                                // The user's account dictionary is keyed by the MD5 of the account
                                // number, as the fallback in GetBankAccountNo also shows. A posted
                                // account number is kept only if it is one of the user's own;
                                // otherwise it is cleared and refused below.
                                string strAccountNumber = GenericMethods.CreateMD5(strBankAcctNo);
                                if (objUser.UserAccDtls.ContainsKey(strAccountNumber))
                                {
                                    strBankAcctNo = objUser.UserAccDtls[strAccountNumber];
                                }
                                else
                                {
                                    strBankAcctNo = string.Empty;
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(strRef))
                            {
                                // Ref is looked up as the key itself, so it is expected to be the
                                // MD5 of one of the user's account numbers, and the plain number
                                // is taken from the value.
                                if (objUser.UserAccDtls.ContainsKey(strRef))
                                {
                                    strBankAcctNo = objUser.UserAccDtls[strRef];
                                }
                                else
                                {
                                    strBankAcctNo = string.Empty;
                                }
                            }

                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load - DIC", "Ref " + strRef + " BankAccNo " + strBankAcctNo + " UserId " + strClientId, "PG");
                        }
                        catch (Exception)
                        {
                            // If the dictionary lookup throws, the account is resolved from
                            // stp_WAGetUserBankDetails instead, matching either the plain number
                            // or the MD5 in Ref.
                            strBankAcctNo = GetBankAccountNo(strRef, strClientId, strUserGroupID, strProductId, strBankAcctNo);
                        }
                    }

                    #endregion

                    // Every later branch relies on a non-empty account number, for example the
                    // HDFCS2S last-digit step and the FromAccountNo fields, so an unresolved
                    // account ends the request here.
                    if (string.IsNullOrWhiteSpace(strBankAcctNo))
                    {
                        Response.Write("<script language=javascript>alert('Invalid Bank Account Number'); </script>");
                        Response.Write("<script language=javascript>window.close();</script>");
                        Response.End();
                    }

                    strOdinConnection = objUser.UserInfo.OMConString;

                    // The manager version selects mapped periodicities and segments and is stored
                    // with the bank request, so it is read once here.
                    string strManagerVersion = objUser.ManagerVersion;

                    #region "Initializing request object"

                    if (strBankId.ToUpper().Trim() == "HDFCS2S")
                    {
                        // Only the exact value "HOLD" gives transaction id 1; "RELEASE", null or
                        // anything else gives 2.
                        iTransactionId = (strHoldRelease == "HOLD") ? 1 : 2;
                        bankrequest.TransactionId = iTransactionId;
                        strInterfaceType = "S2S";

                        // The last digit of the account number picks the agency id. An account
                        // ending in 7 gives "107", and one ending in 0 gives "110" instead of
                        // "100".
                        string strLastDigit = strBankAcctNo.Substring(strBankAcctNo.Length - 1);
                        bankrequest.AgencyId = strLastDigit == "0" ? "11" + strLastDigit : "10" + strLastDigit;
                        bankrequest.AccountCustId = strAccNoCustId;
                        bankrequest.FlagRepeat = 'N';
                    }

                    // For these bank ids the numeric product id is turned into a product name. An
                    // id outside 1 to 20 falls back to the ProductName sent in the request.
                    if (strBankId.ToUpper().Trim() == "OBCHOLD" || strBankId.ToUpper().Trim() == "TECHVIEW" || strBankId.ToUpper().Trim() == "PNBHOLD" || strBankId.ToUpper().Trim() == "ATOMPG" || strBankId.ToUpper().Trim() == "TECHNO" || strBankId.ToUpper().Trim() == "TECHVIEW1" || strBankId.ToUpper().Trim() == "CBIHOLD" || strBankId.ToUpper().Trim() == "INDIANHOLD" || strBankId.ToUpper().Trim() == "ATOMPGDC" || strBankId.ToUpper().Trim()=="BOB" || strBankId.ToUpper().Trim()=="AXISHOLD" || strBankId.ToUpper().Trim() == "UPIATOM" || strBankId.ToUpper().Trim() == "UPIHDFC")
                    {
                        if (strProductId == "1")
                            bankrequest.Product = "NSE";
                        else if (strProductId == "2")
                            bankrequest.Product = "BSE";
                        else if (strProductId == "3")
                            bankrequest.Product = "NSEFO";
                        else if (strProductId == "4")
                            bankrequest.Product = "BSEFO";
                        else if (strProductId == "5")
                            bankrequest.Product = "MCX";
                        else if (strProductId == "6")
                            bankrequest.Product = "NCDEX";
                        else if (strProductId == "7")
                        {
                            // IPO (7) and MF (8) also set strProductCode to the product id. This
                            // changes the release-amount query and the withdrawal call, which
                            // otherwise use product code "1".
                            bankrequest.Product = "IPO";
                            strProductCode = strProductId;
                        }
                        else if (strProductId == "8")
                        {
                            bankrequest.Product = "MF";
                            strProductCode = strProductId;
                        }
                        else if (strProductId == "9")
                            bankrequest.Product = "MCXSX";
                        else if (strProductId == "10")
                            bankrequest.Product = "NSECDS";
                        else if (strProductId == "11")
                            bankrequest.Product = "NSEL";
                        else if (strProductId == "12")
                            bankrequest.Product = "BSECDX";
                        else if (strProductId == "13")
                            bankrequest.Product = "MCXSXEQ";
                        else if (strProductId == "14")
                            bankrequest.Product = "MCXSXFUT";
                        else if (strProductId == "15")
                            bankrequest.Product = "DSE";
                        else if (strProductId == "16")
                            bankrequest.Product = "NMCEFUT";
                        else if (strProductId == "17")
                            bankrequest.Product = "DGCXFUT";
                        else if (strProductId == "18")
                            bankrequest.Product = "BFXFUT";
                        else if (strProductId == "19")
                            bankrequest.Product = "OFS";
                        else if (strProductId == "20")
                            bankrequest.Product = "MCXSXFIM";
                        else
                            bankrequest.Product = strProductName;
                    }
                    
                    // BILL groups product ids into a few names: equity and currency-type ids
                    // become NSE, 5, 6 and 16 become MCX, 11 becomes SPOT, and 7 and 8 keep their
                    // own names and product code.
                    if (strBankId.ToUpper().Trim() == "BILL")
                    {
                        if (strProductId == "1" || strProductId == "2" || strProductId == "3" || strProductId == "4" || strProductId == "9" || strProductId == "10" || strProductId == "12" || strProductId == "13" || strProductId == "14" || strProductId == "15")
                        {
                            bankrequest.Product = "NSE";                            
                        }
                        else if (strProductId == "5" || strProductId == "6" || strProductId == "16")
                        {
                            bankrequest.Product = "MCX";
                        }
                        else if (strProductId == "7")
                        {
                            bankrequest.Product = "IPO";
                            strProductCode = strProductId;
                        }
                        else if (strProductId == "8")
                        {
                            bankrequest.Product = "MF";
                            strProductCode = strProductId;
                        }
                        else if (strProductId == "11")
                            bankrequest.Product = "SPOT";
                        else
                            bankrequest.Product = strProductName;
                    }

                    // With this switch ON, aggregator banks send a product picked by market
                    // segment instead of the requested product, for product ids of 100 and above.
                    if (PGConfigManager.MKTSEG_INSTEAD_OF_PRODUCT_IN_PGAGGREGATOR == "ON")
                    {
                        if (strBankId.ToUpper().Trim() == "ATOMPG" || strBankId.ToUpper().Trim() == "TECHVIEW" || strBankId.ToUpper().Trim() == "TECHVIEW1" || strBankId.ToUpper().Trim() == "ATOMPGDC"  || strBankId.ToUpper().Trim() == "BILL")
                        {
                            // The conversion is outside the inner try, so a non-numeric product id
                            // throws to the outer catch instead of being logged and skipped.
                            int intProductId = Convert.ToInt32(strProductId);

                            try
                            {
                                if (intProductId >= 100)
                                {
                                    Database oDB = DatabaseFactory.CreateDatabase(strPGConnection, true);
                                    DataTable dtGetMappedMarketSegmentForPGAg = oDB.ExecuteDataSet("stp_PGGetMappedMarketSegmentForAggregators", strProductId, strManagerVersion).Tables[0];

                                    if (dtGetMappedMarketSegmentForPGAg != null && dtGetMappedMarketSegmentForPGAg.Rows.Count > 0)
                                    {
                                        string strMktSegment = string.Empty;

                                        // The user's allowed segment keys become a filter list.
                                        // Keys "1" and "3" give "nMarketSegmentId in (1,3)"; with
                                        // no allowed segments the list is "0", which keeps only a
                                        // segment 0 row.
                                        if (objUser.MktSegmentsAllowed != null && objUser.MktSegmentsAllowed.Keys.Count > 0)
                                        {
                                            foreach (string sKey in objUser.MktSegmentsAllowed.Keys)
                                            {
                                                strMktSegment = strMktSegment + sKey + ",";
                                            }
                                        }
                                        else
                                        {
                                            strMktSegment = strMktSegment + "0,";
                                        }

                                        DataView view = dtGetMappedMarketSegmentForPGAg.DefaultView;
                                        view.RowFilter = "nMarketSegmentId in (" + strMktSegment.TrimEnd(',') + ")";
                                        dtGetMappedMarketSegmentForPGAg = view.ToTable();

                                        // The first mapped row that survives the filter gives the
                                        // aggregator product id. When no row survives, Rows[0]
                                        // throws, the catch logs it and Product keeps its earlier
                                        // value.
                                        bankrequest.AggregatorProductId = Convert.ToString(dtGetMappedMarketSegmentForPGAg.Rows[0]["sProductId"]);

                                        // The aggregator product id is mapped to a product name
                                        // with the same 1 to 20 table as the bank branch above. An
                                        // id outside that range leaves Product unchanged.
                                        if (bankrequest.AggregatorProductId == "1")
                                            bankrequest.Product = "NSE";
                                        else if (bankrequest.AggregatorProductId == "2")
                                            bankrequest.Product = "BSE";
                                        else if (bankrequest.AggregatorProductId == "3")
                                            bankrequest.Product = "NSEFO";
                                        else if (bankrequest.AggregatorProductId == "4")
                                            bankrequest.Product = "BSEFO";
                                        else if (bankrequest.AggregatorProductId == "5")
                                            bankrequest.Product = "MCX";
                                        else if (bankrequest.AggregatorProductId == "6")
                                            bankrequest.Product = "NCDEX";
                                        else if (bankrequest.AggregatorProductId == "7")
                                            bankrequest.Product = "IPO";
                                        else if (bankrequest.AggregatorProductId == "8")
                                            bankrequest.Product = "MF";
                                        else if (bankrequest.AggregatorProductId == "9")
                                            bankrequest.Product = "MCXSX";
                                        else if (bankrequest.AggregatorProductId == "10")
                                            bankrequest.Product = "NSECDS";
                                        else if (bankrequest.AggregatorProductId == "11")
                                            bankrequest.Product = "NSEL";
                                        else if (bankrequest.AggregatorProductId == "12")
                                            bankrequest.Product = "BSECDX";
                                        else if (bankrequest.AggregatorProductId == "13")
                                            bankrequest.Product = "MCXSXEQ";
                                        else if (bankrequest.AggregatorProductId == "14")
                                            bankrequest.Product = "MCXSXFUT";
                                        else if (bankrequest.AggregatorProductId == "15")
                                            bankrequest.Product = "DSE";
                                        else if (bankrequest.AggregatorProductId == "16")
                                            bankrequest.Product = "NMCEFUT";
                                        else if (bankrequest.AggregatorProductId == "17")
                                            bankrequest.Product = "DGCXFUT";
                                        else if (bankrequest.AggregatorProductId == "18")
                                            bankrequest.Product = "BFXFUT";
                                        else if (bankrequest.AggregatorProductId == "19")
                                            bankrequest.Product = "OFS";
                                        else if (bankrequest.AggregatorProductId == "20")
                                            bankrequest.Product = "MCXSXFIM";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load - MKTSEG_INSTEAD_OF_PRODUCT_IN_PGAGGREGATOR", ex.ToString(), "PG");
                            }
                        }
                    }
                    if (strBankId.ToUpper().Trim() == "PNBHOLD")
                    {
                        // PNBHoldRelease is read only for PNBHOLD. A missing value throws at the
                        // Trim below and ends in the outer catch.
                        strPNBHoldRelease = isRequest["PNBHoldRelease"];
                        bankrequest.PNBHoldRelease = strPNBHoldRelease;

                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load - PNB", "Initializing PNB Details - " + strPNBHoldRelease, "PG");
                        // A RELEASE is allowed only when the bank's lien balance matches today's
                        // recorded transactions, which needs the reconciliation URL configured for
                        // the bank.
                        if (strPNBHoldRelease.Trim().ToUpper() == "RELEASE")
                        {
                            bankrequest.AppId = "N";
                            bankrequest.Description = "RELEASE";

                            bankrequest.ClientId = strClientId;                            
                            Database oDB_GetBankURLDetails = DatabaseFactory.CreateDatabase(strPGConnection, true);
                            DataSet dsGetBankURLDetails = oDB_GetBankURLDetails.ExecuteDataSet("stp_GetBankURLDetails", strBankId);

                            if (dsGetBankURLDetails != null && dsGetBankURLDetails.Tables[0].Rows.Count > 0 && dsGetBankURLDetails.Tables[0].Columns.Contains("sReconciliationURL"))
                            {
                                string strReconcileUrl = Convert.ToString(dsGetBankURLDetails.Tables[0].Rows[0]["sReconciliationURL"]);

                                // On a mismatch or a failed check the message is written into the
                                // page and Page_Load returns, so no request row is stored and
                                // nothing is sent to the bank.
                                if (!FetchAndCheckPNBLienUnlienBalance(strReconcileUrl))
                                {
                                    string strErrStr = "Request cannot be processed. Kindly contact Administrator/Bank.";
                                    LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", " error Message: " + strErrStr + " UserId: " + bankrequest.ClientId + " ", "PG");
                                    Response.Write(strErrStr);
                                    return;
                                }
                            }
                            else
                            {
                                string strErrStr = "Kindly configure Reconcilation Url";
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", " error Message: " + strErrStr + " ", "PG");
                                // Redirect with true ends the response through
                                // ThreadAbortException, so a bank without a reconciliation URL
                                // cannot go on to a RELEASE.
                                Response.Redirect("~/PaymentGateway/Error.aspx?ErrStr=" + strErrStr, true);
                            }
                        }
                        else
                        {
                            // Any PNBHoldRelease value other than RELEASE is treated as a HOLD
                            // with AppId "P".
                            bankrequest.AppId = "P";
                            bankrequest.Description = "HOLD";
                        }

                        bankrequest.CustomerName = objUser.UserName;

                        bankrequest.ServerName = PGConfigManager.PG_PNB_SERVER.ToString();

                        Database oDB = DatabaseFactory.CreateDatabase(strWAConnection, true);
                        // The user's PAN comes from the web-admin database. When no row is
                        // returned, UserPANNo is left unset.
                        DataTable dt_UserPanNo = oDB.ExecuteDataSet("stp_WAGetUser_PersonalInfo", objUser.UserId, objUser.GroupId).Tables[0];

                        if (dt_UserPanNo.Rows.Count > 0)
                        {
                            bankrequest.UserPANNo = Convert.ToString(dt_UserPanNo.Rows[0]["sPAN"]);
                        }
                    }

                    if (strBankId.ToUpper().Trim() == "INGHOLD")
                    {
                        strINGResponse = isRequest["INGResponse"];
                        strINGHoldRelease = isRequest["INGHoldRelease"];
                        string strExpiryDate = isRequest["ExpiryDate"];

                        // Under the CNT interface, a HOLD request without an INGResponse is first
                        // sent to RequestING.aspx with all its parameters. That page is expected
                        // to post back with INGResponse, OTAC and TransactionRefNo filled in.
                        if (Convert.ToString(Session["Interface"]) == "CNT")
                        {
                            if (strINGHoldRelease.Trim().ToUpper() == "HOLD" && string.IsNullOrEmpty(strINGResponse))
                            {
                                string strIngParam = isRequest.ToString();
                                string strTxnRefNo = string.Empty;
                                bankrequest.TransactionRefNo = strTxnRefNo;
                                bankrequest.SuccessFlag = 'N';
                                bankrequest.FailureFlag = 'N';
                                // An empty TransactionRefNo parameter is appended to the forwarded
                                // parameters, and Page_Load returns without storing anything.
                                strIngParam = strIngParam + "&TransactionRefNo=" + strTxnRefNo;
                                Response.Redirect("RequestING.aspx?" + strIngParam, false);
                                return;
                            }

                            string strOTAC = isRequest["OTAC"];
                            bankrequest.ClientId = strClientId;

                            // A RELEASE never carries an OTAC and always gets a new reference
                            // number from GetTransactionRefNo. A CNT HOLD keeps the OTAC and
                            // reference number that came back in the request.
                            if (strINGHoldRelease.Trim().ToUpper() == "RELEASE")
                            {
                                bankrequest.AppId = "N";
                                bankrequest.Description = "RELEASE";
                                bankrequest.OTAC = string.Empty;
                                bankrequest.TransactionRefNo = GetTransactionRefNo();
                            }
                            else
                            {
                                string strTransactionRefNo = isRequest["TransactionRefNo"];
                                bankrequest.AppId = "P";
                                bankrequest.Description = "HOLD";
                                bankrequest.ExpiryDate = strExpiryDate;
                                bankrequest.OTAC = strOTAC;
                                bankrequest.TransactionRefNo = strTransactionRefNo;
                            }
                        }
                        else
                        {
                            // Outside CNT no OTAC is used, and both HOLD and RELEASE get a newly
                            // generated reference number. A HOLD also carries the requested expiry
                            // date.
                            bankrequest.ClientId = strClientId;
                            if (strINGHoldRelease.Trim().ToUpper() == "RELEASE")
                            {
                                bankrequest.AppId = "N";
                                bankrequest.Description = "RELEASE";
                                bankrequest.OTAC = string.Empty;
                                bankrequest.TransactionRefNo = GetTransactionRefNo();
                            }
                            else
                            {
                                string strTransactionRefNo = isRequest["TransactionRefNo"];
                                bankrequest.AppId = "P";
                                bankrequest.Description = "HOLD";
                                bankrequest.ExpiryDate = strExpiryDate;
                                bankrequest.OTAC = string.Empty;
                                bankrequest.TransactionRefNo = GetTransactionRefNo();
                            }
                        }

                    }
                    else if (strBankId.ToUpper().Trim() == "SIBHOLD")
                    {
                        // SIBHOLD sets the HOLD/RELEASE fields only when HoldRelease was sent, and
                        // only a HOLD gets today's date as expiry. Any other value leaves AppId
                        // unset and Description "-".
                        if (strHoldRelease != null)
                        {
                            bankrequest.TransactionType = strHoldRelease;

                            if (bankrequest.TransactionType == "HOLD")
                            {
                                bankrequest.AppId = "P";
                                bankrequest.Description = "HOLD";
                                // Unlike the bank request's DateTime, these slashes are not
                                // quoted, so the culture's date separator is used.
                                bankrequest.ExpiryDate = System.DateTime.Now.ToString("dd/MM/yyyy");
                            }
                            else if (bankrequest.TransactionType == "RELEASE")
                            {
                                bankrequest.AppId = "N";
                                bankrequest.Description = "RELEASE";
                            }
                        }
                    }
                    else if (strBankId.ToUpper().Trim() == "OBCHOLD" || strBankId.ToUpper().Trim() == "CBIHOLD" || strBankId.ToUpper().Trim() == "INDIANHOLD" || strBankId.ToUpper().Trim() == "HDFCS2S" || strBankId.ToUpper().Trim() == "ANDHRA" || strBankId.ToUpper().Trim() == "UBIHOLD" || strBankId.ToUpper().Trim() == "BOMHOLD" || strBankId.ToUpper().Trim() == "BOB" || strBankId.ToUpper().Trim() == "AXISHOLD")
                    {
                        // For this group, HoldRelease sets TransactionType, which the RELEASE
                        // check further down reads. A missing value leaves TransactionType unset,
                        // so the request is never handled as a release.
                        if (strHoldRelease != null)
                        {
                            bankrequest.TransactionType = strHoldRelease;

                            #region Transaction Type-Hold/Release

                            if (bankrequest.TransactionType == "HOLD")
                            {
                                bankrequest.AppId = "P";
                                bankrequest.Description = "HOLD";
                            }
                            else if (bankrequest.TransactionType == "RELEASE")
                            {
                                bankrequest.AppId = "N";
                                bankrequest.Description = "RELEASE";
                            }

                            #endregion

                            // The expiry is today for this group, except BOB and AXISHOLD, which
                            // carry a fixed far-future expiry.
                            bankrequest.ExpiryDate = System.DateTime.Now.ToString("dd/MM/yyyy");

                            if (strBankId.ToUpper().Trim() == "BOB" || strBankId.ToUpper().Trim()=="AXISHOLD")
                            {
                                bankrequest.ExpiryDate = "31/12/2099";
                            }
                        }
                    }

                    if (strBankId.ToUpper().Trim() == "OBCHOLD")
                    {
                        bankrequest.ServerName = PGConfigManager.OBC_SERVER_NAME;
                    }

                    #endregion

                    // Fetcher for the user's Odin database, used only by the UCOHOLDSYNC DP-id
                    // lookup.
                    GenericDBManipulation.DataFetcher dfOdin = new GenericDBManipulation.DataFetcher(strOdinConnection);

                    int nRecordCount = 0;
                    string stErrMsg = string.Empty;

                    #region "DBOperation -  Retrieving MemberLoginId and MemberPassword"

                    // CBIHOLD asks the PG database about the client's last transaction for this
                    // AppId. A result of "0" stops the request with message PG05.
                    if(strBankId =="CBIHOLD")
                    {
                        // EscapeSql doubles single quotes so each value stays inside its quoted
                        // parameter in the Exec text.
                        string strCheckCBILastTrans = "Exec stp_PGCheckCBILastTransaction '" + EscapeSql(strClientId) + "', ";
                        strCheckCBILastTrans = strCheckCBILastTrans + "'" + EscapeSql(bankrequest.AppId) + "', '" + EscapeSql(strBankId.ToUpper().Trim()) + "'";

                        string strCBIUnlienStatus = (string)df.ExecuteScalar(strCheckCBILastTrans, ref nRecordCount, ref stErrMsg);

                        if(strCBIUnlienStatus == "0")
                        {
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "CBIAlert", "<script language = javascript>alert('" + MsgManager.GetMsgCodeValue("PG05") + "');</script>");
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "CBIAlertClose", "<script language='javascript'>window.close();</script>");
                            return;
                        }
                    }
                    // ATOM banks and PNBHOLD need merchant credentials from
                    // stp_GetBankMerchantAndGroupId. ATOM banks also take their transaction type
                    // from configuration, while PNBHOLD keeps the one set earlier.
                    if (strBankId.ToUpper().Trim() == "ATOMPG" || strBankId.ToUpper().Trim() == "ATOMPGDC" || strBankId== "PNBHOLD")
                    {
                        if (strBankId != "PNBHOLD")
                        {
                            bankrequest.TransactionType = PGConfigManager.PG_ATOM_TRANSTYPE;
                        }
                        strMemberLoginId = "";
                        strMemberPassword = "";
                        string strGetBankMerchantAndGroupId = "";

                        DataSet dsGetBankMerchantAndGroupIdDetails = new DataSet();

                        // When XPLAZA is ON the lookup is narrowed by user group; otherwise an
                        // empty group is passed.
                        if (ConfigManager.XPLAZA_ACTIVE_STATUS.Trim().ToUpper().Equals("ON"))
                        {
                            strGetBankMerchantAndGroupId = "Exec stp_GetBankMerchantAndGroupId '" + EscapeSql(strBankId.ToUpper().Trim()) + "', ";
                            strGetBankMerchantAndGroupId = strGetBankMerchantAndGroupId + "'" + EscapeSql(strProductId) + "', '" + EscapeSql(strUserGroupID.Trim()) + "'";
                        }
                        else
                        {
                            strGetBankMerchantAndGroupId = "Exec stp_GetBankMerchantAndGroupId '" + EscapeSql(strBankId.ToUpper().Trim()) + "', ";
                            strGetBankMerchantAndGroupId = strGetBankMerchantAndGroupId + "'" + EscapeSql(strProductId) + "', ''";
                        }

                        dsGetBankMerchantAndGroupIdDetails = df.ExecuteDataSet(strGetBankMerchantAndGroupId, ref nRecordCount, ref stErrMsg);
                        df.CloseConnection();
                        // A failed query logs the error, redirects to Error.htm and returns.
                        // ErrorLog's redirect does not end the response, so the explicit return is
                        // what stops Page_Load.
                        if (nRecordCount != 0)
                        {
                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.htm");
                            return;
                        }
                        if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows.Count > 0)
                        {

                            strMemberLoginId = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sMemberLoginId"]);
                            strMemberPassword = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sMemberPassword"]);
                            bankrequest.MemberLoginId = strMemberLoginId.Trim();

                            if (!string.IsNullOrWhiteSpace(strMemberPassword))
                            {
                                // The stored password is decrypted before it is put on the
                                // request. An empty stored password leaves MemberPassword unset.
                                bankrequest.MemberPassword = FT.iNetNet.CommonMethods.Decrypting(strMemberPassword);
                            }

                            // The hash keys are copied only when the procedure returns those
                            // columns, so an older result shape still works.
                            if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sATOMRequestHASHKey"))
                            {
                                bankrequest.ATOMRequestHASHKey = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sATOMRequestHASHKey"]);
                            }

                            if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sATOMResponseHASHKey"))
                            {
                                bankrequest.ATOMResponseHASHKey = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sATOMResponseHASHKey"]);
                            }
                        }
                        else
                        {
                            // No credential row for this bank and product means the request cannot
                            // go on; the error is logged and the user is sent to Error.htm.
                            String strError = "You have to enter details for the selected Member Id";
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", strError, "PG");
                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.htm");
                            return;
                        }
                        dsGetBankMerchantAndGroupIdDetails.Dispose();
                    }

                    // The '1' argument is passed unchanged. The product must have at least one
                    // mapped periodicity, because one detail row per periodicity is inserted under
                    // the transaction reference later.
                    string strStoreProcForMappedPeriodicity = "Exec stp_GetMappedPGPeriodicity '" + EscapeSql(strProductId) + "', '1', '" + EscapeSql(strManagerVersion) + "'";
                    dsMappedPeriodicity = new DataSet();
                    dsMappedPeriodicity = df.ExecuteDataSet(strStoreProcForMappedPeriodicity, ref nRecordCount, ref stErrMsg);
                    // An empty mapping registers an alert and window-close script and returns, so
                    // the page renders only those scripts.
                    if (dsMappedPeriodicity.Tables[0].Rows.Count == 0)
                    {
                        ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "A", "<script language = javascript>alert('Please map atleast one periodicity for the selected Exchange');</script>");
                        ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "B", "<script language='javascript'>window.close();</script>");
                        return;
                    }

                    #endregion

                    #region "GetUniqueId For TransactionRefNo"

                    // Unique-id type 12 is used for every bank except HDFCS2S, which uses type 9.
                    // The result becomes the transaction reference number.
                    int nId = 12;
                    String strStoreProc = string.Empty;
                    Object objUniqueID = string.Empty;

                    if (strBankId.ToUpper().Trim() == "HDFCS2S")
                    {
                        nId = 9;
                    }
                    else
                    {
                        nId = 12;
                    }

                    strStoreProc = "Exec stp_GetUniqueID " + nId;
                    objUniqueID = df.ExecuteScalar(strStoreProc, ref nRecordCount, ref stErrMsg);
                    df.CloseConnection();
                    if (nRecordCount != 0)
                    {
                        ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                        return;
                    }

                    // INGHOLD keeps the reference number from its own branch; every other bank
                    // takes the new unique id with both success and failure flags at 'N'.
                    if (strBankId.ToUpper().Trim() != "INGHOLD")
                    {
                        bankrequest.TransactionRefNo = Convert.ToString(objUniqueID);
                        bankrequest.SuccessFlag = 'N';
                        bankrequest.FailureFlag = 'N';
                    }

                    #endregion

                    int intCountPeriodicity = dsMappedPeriodicity.Tables[0].Rows.Count;

                    #region "Bankwise requirement"

                    string strStoredProcedureName = string.Empty;

                    // FED and PNBDIRECT also need the raw product id on the request.
                    if (strBankId.ToUpper().Trim() == "FED" || strBankId.ToUpper().Trim() == "PNBDIRECT")
                    {
                        bankrequest.ProductId = strProductId;
                    }

                    if (strBankId.ToUpper().Trim() == "CITI")
                    {
                        // CITI derives its trace number from the new unique id through a stored
                        // procedure, and a failure ends the request with the error page.
                        strStoreProc = "EXEC stp_GenerateCITITraceNumber '" + EscapeSql(Convert.ToString(objUniqueID)) + "'";
                        object objPGTraceNo = df.ExecuteScalar(strStoreProc, ref nRecordCount, ref stErrMsg);
                        df.CloseConnection();
                        if (nRecordCount != 0)
                        {
                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                            return;
                        }
                        bankrequest.PGTraceNo = Convert.ToString(objPGTraceNo);
                    }
                    // ATOM banks record the mapped bank id. With the old request format they first
                    // fetch a token from the bank before the user is sent on.
                    if (strBankId.ToUpper().Trim() == "ATOMPG" || strBankId.ToUpper().Trim() == "ATOMPGDC")
                    {
                        try
                        {
                            bankrequest.MappedBankId = strMappedBankId;

                            // A blank or OFF setting means the old format, where this page calls
                            // the bank for a token. With any other value this step is skipped.
                            if (string.IsNullOrEmpty(PGConfigManager.PG_ATOM_NEWREQUESTFORMAT) || PGConfigManager.PG_ATOM_NEWREQUESTFORMAT == "OFF")
                            {
                                int nRecordCountGABD = 0;
                                string stErrMsgGABD = "";
                                string strBankURL = "";
                                DataSet dsBankURL = null;
                                string strGetActiveBankURLDetails = "EXEC stp_GetActiveBankDetails '" + EscapeSql((bankrequest.BankID).Trim()) + "'";

                                dsBankURL = df.ExecuteDataSet(strGetActiveBankURLDetails, ref nRecordCountGABD, ref stErrMsgGABD);
                                df.CloseConnection();
                                // For stp_GetActiveBankDetails a zero count means success, and
                                // only then is the bank URL read from the first row.
                                if (nRecordCountGABD == 0)
                                {
                                    strBankURL = Convert.ToString(dsBankURL.Tables[0].Rows[0]["sBankURL"]);

                                    HttpWebRequest req = null;
                                    // The client code is encrypted according to
                                    // ClientCodeEncryptionFlag, which was forced to "2" for ATOM
                                    // banks.
                                    string strClientCode = bankrequest.ClientCodeEncryption(strClientId);
                                    // PG_ATOM_REQUESTMETHOD selects a form POST or a GET with the
                                    // same parameters in the query string.
                                    if (PGConfigManager.PG_ATOM_REQUESTMETHOD.ToUpper().Trim() == "POST")
                                    {

                                        req = (HttpWebRequest)WebRequest.Create(strBankURL);
                                        req.Method = "POST";
                                        req.ContentType = "application/x-www-form-urlencoded";
                                        req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                                        // Values are joined without URL encoding, so they must not
                                        // contain '&' or '=' to stay separate parameters.
                                        string strPost = "login=" + bankrequest.MemberLoginId + "&pass=" + bankrequest.MemberPassword + "&ttype=" + bankrequest.TransactionType + "&prodid=" + bankrequest.Product +
                                            "&amt=" + bankrequest.Amount + "&txnscamt=" + bankrequest.ServiceCharge + "&txnid=" + bankrequest.TransactionRefNo + "&clientcode=" + strClientCode +
                                            "&custacc=" + strBankAcctNo + "&txncurr=" + bankrequest.Currency + "&date=" + bankrequest.DateTime;

                                        // ATOMPG adds the mapped bank id. ATOMPGDC adds mdd=DC
                                        // only when BlockThirdParty is "0".
                                        if (strBankId.ToUpper().Trim() == "ATOMPG")
                                        {
                                            strPost = strPost + "&bankid=" + bankrequest.MappedBankId;
                                        }
                                        else if (strBankId.ToUpper().Trim() == "ATOMPGDC")
                                        {
                                            if (bankrequest.BlockThirdParty == "0")
                                            {
                                                strPost += "&mdd=DC";
                                            }
                                        }

                                        // The password is masked in the logged URL by replacing
                                        // the exact "&pass=" value.
                                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "ATOM URL[POST] - " + strBankURL + "?" + strPost.Replace("&pass=" + bankrequest.MemberPassword, "&pass=****"), "PG");

                                        byte[] postBytes = Encoding.UTF8.GetBytes(strPost);

                                        req.ContentLength = postBytes.Length;
                                        req.AllowAutoRedirect = true;
                                        Stream stOut = req.GetRequestStream();
                                        stOut.Write(postBytes, 0, postBytes.Length);
                                        stOut.Close();
                                    }
                                    else
                                    {
                                        string strGet = "login=" + bankrequest.MemberLoginId + "&pass=" + bankrequest.MemberPassword + "&ttype=" + bankrequest.TransactionType + "&prodid=" + bankrequest.Product +
                                            "&amt=" + bankrequest.Amount + "&txnscamt=" + bankrequest.ServiceCharge + "&txnid=" + bankrequest.TransactionRefNo + "&clientcode=" + strClientCode +
                                            "&custacc=" + strBankAcctNo + "&txncurr=" + bankrequest.Currency + "&date=" + bankrequest.DateTime;

                                        if (strBankId.ToUpper().Trim() == "ATOMPG")
                                        {
                                            strGet = strGet + "&bankid=" + bankrequest.MappedBankId;
                                        }
                                        else if (strBankId.ToUpper().Trim() == "ATOMPGDC")
                                        {
                                            if (bankrequest.BlockThirdParty == "0")
                                            {
                                                strGet += "&mdd=DC";
                                            }
                                        }

                                        Uri uriGet = new Uri(strBankURL + "?" + strGet);

                                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "ATOM URL[GET] - " + strBankURL + "?" + strGet.Replace("&pass=" + bankrequest.MemberPassword, "&pass=****"), "PG");

                                        req = (HttpWebRequest)WebRequest.Create(uriGet);
                                        req.Method = "GET";
                                        req.ContentType = "application/x-www-form-urlencoded";
                                        req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                                    }
                                    HttpWebResponse resp;
                                    resp = (HttpWebResponse)req.GetResponse();
                                    BinaryReader br = new BinaryReader(resp.GetResponseStream());
                                    string strResult = "";
                                    // The body is read in 4096-byte chunks until an empty read,
                                    // each chunk decoded as ASCII and appended.
                                    while (true)
                                    {
                                        byte[] content = br.ReadBytes(4096);
                                        if (content.Length == 0)
                                            break;

                                        strResult = strResult + System.Text.Encoding.ASCII.GetString(content);
                                    }
                                    br.Close();
                                    resp.Close();


                                    if (strResult != "")
                                    {

                                        string strFinalResponse = strResult.Trim();

                                        XmlDocument xd = new XmlDocument();
                                        // With XmlResolver null, DTDs or entities referred to in
                                        // the bank's response are not fetched while loading.
                                        xd.XmlResolver = null;
                                        xd.LoadXml(strFinalResponse);

                                        string strStatusCode = "";
                                        string strTrasactionType = "";
                                        string strTempTransactionId = "";
                                        string strToken = "";
                                        string strTransactionStage = "";

                                        // The five values are read by position from a fixed path:
                                        // second top-level node, its first child, that child's
                                        // first child, then children 0 to 4 (status code,
                                        // transaction type, temp transaction id, token, stage).
                                        // The response must have a node before the root element,
                                        // such as an XML declaration, or the index throws and the
                                        // catch sends the user to Error.htm.
                                        strStatusCode = (xd.ChildNodes[1].ChildNodes[0].ChildNodes[0].ChildNodes).Item(0).InnerText.Trim();
                                        strTrasactionType = (xd.ChildNodes[1].ChildNodes[0].ChildNodes[0].ChildNodes).Item(1).InnerText.Trim();
                                        strTempTransactionId = (xd.ChildNodes[1].ChildNodes[0].ChildNodes[0].ChildNodes).Item(2).InnerText.Trim();
                                        strToken = (xd.ChildNodes[1].ChildNodes[0].ChildNodes[0].ChildNodes).Item(3).InnerText.Trim();
                                        strTransactionStage = (xd.ChildNodes[1].ChildNodes[0].ChildNodes[0].ChildNodes).Item(4).InnerText.Trim();

                                        // The bank's answer is stored against the transaction
                                        // reference number and client before the values are copied
                                        // onto the request.
                                        string strInsertPGATOMResponse = "Exec stp_InsertPGATOMResponse '" + EscapeSql(bankrequest.TransactionRefNo) + "', '" + EscapeSql(strStatusCode) + "', ";
                                        strInsertPGATOMResponse = strInsertPGATOMResponse + "'" + EscapeSql(strTrasactionType) + "', '" + EscapeSql(strTempTransactionId) + "', '" +
                                            EscapeSql(strToken) + "', '" + EscapeSql(strTransactionStage) + "', '', '', '" + EscapeSql(strClientId) + "'";

                                        df.ExecuteQuery(strInsertPGATOMResponse, ref nRecordCountGABD, ref stErrMsgGABD);
                                        df.CloseConnection();

                                        bankrequest.TransactionType = strTrasactionType.Trim();
                                        bankrequest.TempTransactionId = strTempTransactionId.Trim();
                                        bankrequest.Token = strToken.Trim();
                                        bankrequest.TransactionStage = strTransactionStage.Trim();

                                        // The insert result is checked only after the values are
                                        // copied, so a failed insert still ends the request with
                                        // the error page.
                                        if (nRecordCountGABD != 0)
                                        {
                                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsgGABD, "Error.htm");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // An empty body is treated as no response and ends the
                                        // request with Error.htm.
                                        string strMsg = "No response from the server";
                                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", strMsg, "PG");
                                        ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.htm");
                                        return;
                                    }
                                }
                                else
                                {
                                    ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsgGABD, "Error.htm");
                                    return;
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", ex.ToString(), "Error.htm");
                            return;
                        }
                    }

                    // UPI and wallet-style banks build their reference number from the product
                    // mapping and load merchant credentials, URLs and bank-specific user details.
                    if (strBankId.ToUpper().Trim() == "UPIATOM" || strBankId.ToUpper().Trim() == "UPIHDFC" || strBankId.ToUpper().Trim() == "UPIRAZORPAY" || strBankId.ToUpper().Trim() == "RAZORPAY" || strBankId.ToUpper().Trim() == "PAYTM" || strBankId.ToUpper().Trim() == "UPIPAYTM" || strBankId.ToUpper().Trim() == "PAYU" || strBankId.ToUpper().Trim() == "UPIPAYU")
                    {
                        try
                        {
                            Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);

                            // The mapping is cached in session per product, so repeated requests
                            // in one session reuse the first result.
                            DataSet dsGetUPIProductMap = GetPGUPIProductMapping(strProduct.ToUpper().Trim());


                            //Transaction RefNo
                            if (dsGetUPIProductMap != null && dsGetUPIProductMap.Tables[0].Rows.Count == 0)
                            {
                                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "UPIProductmapping data not found", "PG");
                                ErrorLog(df, "ProcessSendData.aspx", "Page_Load", "UPIProductmapping data not found", "Error.htm");
                                return;
                            }

                            if (dsGetUPIProductMap != null && dsGetUPIProductMap.Tables[0].Rows.Count > 0)
                            {
                                // The reference number joins the configured prefix, the mapped
                                // member id, the mapped product value and the unique id; prefix
                                // "P", member "M1", value "V" and id "77" give "P" + "M1" + "V" +
                                // "77" = "PM1V77".
                                bankrequest.TransactionRefNo = ConfigManager.PG_TRANNO_PREDECESSOR + Convert.ToString(dsGetUPIProductMap.Tables[0].Rows[0]["sMemberID"])+Convert.ToString(dsGetUPIProductMap.Tables[0].Rows[0]["sProductValue"]) + Convert.ToString(objUniqueID);
                            }                                                       
                            

                            bankrequest.UPIID = strUPIID;

                            // All banks in this group use the configured ATOM-PG transaction type.
                            bankrequest.TransactionType = ConfigManager.PG_ATOMPGTransactionType; 
                            bankrequest.FromCustomerId= strClientId;
                            bankrequest.FromAccountNo = strBankAcctNo;

                            strMemberLoginId = "";
                            strMemberPassword = "";
                            string strGetBankMerchantAndGroupId = "";

                            DataSet dsGetBankMerchantAndGroupIdDetails = new DataSet();


                            // This lookup never filters by user group, unlike the ATOM branch with
                            // XPLAZA ON.
                            strGetBankMerchantAndGroupId = "Exec stp_GetBankMerchantAndGroupId '" + EscapeSql(strBankId.ToUpper().Trim()) + "', ";
                            strGetBankMerchantAndGroupId = strGetBankMerchantAndGroupId + "'" + EscapeSql(strProductId) + "', ''";


                            dsGetBankMerchantAndGroupIdDetails = df.ExecuteDataSet(strGetBankMerchantAndGroupId, ref nRecordCount, ref stErrMsg);
                            df.CloseConnection();
                            if (nRecordCount != 0)
                            {
                                ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.htm");
                                return;
                            }
                            if (dsGetBankMerchantAndGroupIdDetails != null && dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows.Count > 0)
                            {

                                strMemberLoginId = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sMemberLoginId"]);
                                strMemberPassword = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sMemberPassword"]);
                                bankrequest.MemberLoginId = strMemberLoginId.Trim();

                                if (!string.IsNullOrEmpty(strMemberPassword))
                                {
                                    bankrequest.MemberPassword = FT.iNetNet.CommonMethods.Decrypting(strMemberPassword);
                                }

                                if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sATOMRequestHASHKey"))
                                {
                                    bankrequest.ATOMRequestHASHKey = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sATOMRequestHASHKey"]);
                                }

                                if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sATOMResponseHASHKey"))
                                {
                                    bankrequest.ATOMResponseHASHKey = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sATOMResponseHASHKey"]);
                                }

                                if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sBankURL"))
                                {
                                    bankrequest.BankURL = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sBankURL"]);
                                }

                                if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sReturnURL"))
                                {
                                    bankrequest.ReturnURL = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sReturnURL"]);
                                }

                                // UPIHDFC also needs the merchant VPA from the mapping and the
                                // user's mobile number and email.
                                if (strBankId.ToUpper().Trim() == "UPIHDFC")
                                {        
                                    if (dsGetBankMerchantAndGroupIdDetails.Tables[0].Columns.Contains("sMerchantVPA"))
                                    {
                                        bankrequest.MerchantVPA = Convert.ToString(dsGetBankMerchantAndGroupIdDetails.Tables[0].Rows[0]["sMerchantVPA"]);
                                    }

                                    bankrequest.UserMobileNo = objUser.Mobile;
                                    bankrequest.UserEmail = objUser.Email;
                                }

                                // Paytm and PayU banks carry the product id, user group, account
                                // number and requested product name. BankCode starts empty and
                                // only PAYTM and PAYU read it from the request.
                                if (strBankId.ToUpper().Trim() == "PAYTM" || strBankId.ToUpper().Trim() == "UPIPAYTM" || strBankId.ToUpper().Trim() == "PAYU" || strBankId.ToUpper().Trim() == "UPIPAYU")
                                {
                                    bankrequest.BankCode = "";
                                    bankrequest.ProductId = strProductId;

                                    if (strBankId.ToUpper().Trim() == "PAYTM" || strBankId.ToUpper().Trim() == "PAYU")
                                    {
                                        if (isRequest["BankCode"] != null)
                                        {
                                            bankrequest.BankCode = Convert.ToString(isRequest["BankCode"]);                                          
                                        }
                                    }


                                    bankrequest.UserGroupID = strUserGroupID;
                                    bankrequest.BankAccNo = strBankAcctNo;
                                    bankrequest.Product = strProductName.Trim();

                                    if (strBankId.ToUpper().Trim() == "PAYTM" || strBankId.ToUpper().Trim() == "PAYU")
                                    {
                                        // A card or netbanking request without a BankCode is
                                        // refused. Redirect with true ends the response, and the
                                        // ThreadAbortException catch below keeps that out of the
                                        // error handling.
                                        if (bankrequest.BankCode.Length == 0)
                                        {
                                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", "Bank Code not mapped for Paytm", "PG");

                                            Response.Redirect("~/PaymentGateway/Error.aspx", true);
                                        }
                                    }

                                    #region "Retrieving Bank Details for PayU"
                                    // PayU takes the IFSC from the first bank row for the user,
                                    // product and account, plus the user's email, mobile and name.
                                    // These comparisons are exact-case.
                                    if (strBankId=="PAYU" || strBankId == "UPIPAYU")
                                    {
                                        DataSet ds_WAGetUserBankDetails = oDB.ExecuteDataSet("stp_WAGetUserBankDetails", strClientId, strUserGroupID, "", strBankAcctNo, strProductId);

                                        bankrequest.BankIFSC = Convert.ToString(ds_WAGetUserBankDetails.Tables[0].Rows[0]["sIFSC"]);       
                                        bankrequest.UserEmail = objUser.Email;
                                        bankrequest.UserMobileNo = objUser.Mobile;
                                        bankrequest.CustomerName = objUser.UserName;
                                    }

                                    #endregion

                                }
                            }
                            else
                            {
                                String strError = "You have to enter details for the selected Member Id";
                                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", strError, "PG");
                                ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.htm");
                                return;
                            }
                            dsGetBankMerchantAndGroupIdDetails.Dispose();
                            dsGetUPIProductMap.Dispose();
                            // The mapped bank id from the request is kept on the request for every
                            // bank in this group.
                            bankrequest.MappedBankId = strMappedBankId;
                        }

                        catch (System.Threading.ThreadAbortException) { }
                        catch (Exception ex)
                        {                            
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString(), "PG");
                            Response.Redirect("Error.htm", false);
                            return;
                        }
                    }

                    if (strBankId.ToUpper().Trim().Equals("TECHVIEW1") || strBankId.ToUpper().Trim().Equals("BILL"))
                    {
                        bankrequest.MappedBankId = strMappedBankId;
                    }

                    bankrequest.INBRefNo = string.Empty;

                    // CBIHOLD fetches an INB reference number for the client, group, bank and
                    // today's date; every other bank keeps the empty value set just above.
                    if (strBankId.ToUpper().Trim().Equals("CBIHOLD"))
                    {
                        int nRecordCountINB = 0;
                        String stErrMsgINB = "";

                        string strCBIINBRefNo = "Exec stp_PGGetINBRefNo '" + EscapeSql(strClientId) + "','" + EscapeSql(strUserGroupID) + "','" + EscapeSql(strBankId) + "','" + DateTime.Now.ToString("MM/dd/yyyy") + "'";

                        // The result of this query is not checked; a null or failed result leaves
                        // INBRefNo as an empty string.
                        object objINBRefNo = df.ExecuteScalar(strCBIINBRefNo, ref nRecordCountINB, ref stErrMsgINB);

                        bankrequest.INBRefNo = Convert.ToString(objINBRefNo);
                    }


                    // One detail row is inserted per mapped periodicity under the reference
                    // number. The loop stops at the first failure, and the check below turns that
                    // into an error.
                    for (int intCount = 0; intCount < intCountPeriodicity; intCount++)
                    {
                        string strPeriodicityDetails = "Exec stp_InsertAdminPeriodicityDetails '" + EscapeSql(bankrequest.TransactionRefNo) + "', ";
                        strPeriodicityDetails = strPeriodicityDetails + "" + Convert.ToString(dsMappedPeriodicity.Tables[0].Rows[intCount]["nPGPeriodicityId"]) + ", '1', '" + EscapeSql(strManagerVersion) + "'";

                        df.ExecuteQuery(strPeriodicityDetails, ref nRecordCount, ref stErrMsg);
                        if (nRecordCount != 0)
                            break;
                    }
                    if (nRecordCount != 0)
                    {
                        stErrMsg += " Mapping Exchange With periodicity";
                        ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                        return;
                    }
                    Object objUserGroupID = strUserGroupID;
                    // The allocation row stores client, numeric product id, amount, service
                    // charge, reference number and trimmed user group. Int32.Parse throws on a
                    // non-numeric product id, which the outer catch handles.
                    String strsql = "Exec stp_InsertFundsAllocation '" + EscapeSql(strClientId) + "', " + Int32.Parse(strProductId) + ", " + bankrequest.Amount + ", " + bankrequest.ServiceCharge + ", '" + EscapeSql(bankrequest.TransactionRefNo) + "', '" + EscapeSql(Convert.ToString(objUserGroupID).Trim()) + "'";
                    df.ExecuteQuery(strsql, ref nRecordCount, ref stErrMsg);
                    df.CloseConnection();
                    if (nRecordCount != 0)
                    {
                        ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                        return;
                    }

                    // FromAccountNo is the resolved plain account number. TMB is the one bank that
                    // receives the account number as the customer id as well.
                    bankrequest.FromCustomerId = strClientId;
                    bankrequest.FromAccountNo = strBankAcctNo;

                    if (strBankId.ToUpper().Trim() == "TMB")
                        bankrequest.FromCustomerId = strBankAcctNo;

                    // A RELEASE runs balance checks and withdraws the amount before the bank is
                    // asked to unblock it. PNBHOLD and INGHOLD use their own RELEASE flags, the
                    // others use TransactionType, and all of these compare the bank id exactly as
                    // received.
                    if ((strBankId == "PNBHOLD" && strPNBHoldRelease.ToUpper() == "RELEASE") ||
                        (strBankId == "INGHOLD" && strINGHoldRelease.ToUpper() == "RELEASE") ||
                        (strBankId == "CBIHOLD" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "OBCHOLD" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "SIBHOLD" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "INDIANHOLD" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "HDFCS2S" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "UBIHOLD" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "BOB" && bankrequest.TransactionType == "RELEASE") ||
                        (strBankId == "AXISHOLD" && bankrequest.TransactionType == "RELEASE"))
                    {
                        nRecordCount = 0;
                        stErrMsg = "";

                        // Balances are refreshed first, either straight from the database or
                        // through the queue request, so the checks below read current figures.
                        CreateFundAllocationRequest(strClientId, strUserGroupID);

                        DateTime systemDate = System.DateTime.Now;
                        string sToday = systemDate.ToString("MM/dd/yyyy");
                        int ssMonth = Convert.ToInt32(sToday.Substring(0, 2));
                        int ssDay = Convert.ToInt32(sToday.Substring(3, 2));
                        int ssYear = Convert.ToInt32(sToday.Substring(6, 4));
                        // The date becomes an eight-digit yyyyMMdd number, (year*100 + month)*100
                        // + day, and is passed as both the start and end of today's range.
                        long nToday = (ssYear * 100 + ssMonth) * 100 + ssDay;

                        string strPGGetTodaysReleaseAmount = string.Empty;

                        // With limits OFF, PNBHOLD reads today's amount from its bank requests;
                        // every other case uses the general procedure.
                        if (PGConfigManager.PG_LIMITS_FLAG == "OFF" && strBankId == "PNBHOLD")
                        {
                            strPGGetTodaysReleaseAmount = "Exec stp_PGGetTodaysReleaseAmountFromBankRequest '" + EscapeSql(strClientId) + "', '" + EscapeSql(strUserGroupID.Trim()) + "', ";
                            strPGGetTodaysReleaseAmount = strPGGetTodaysReleaseAmount + "'" + EscapeSql(strBankId) + "', " + nToday + ", " + nToday + ", '" + EscapeSql(strProductCode) + "' ";
                        }
                        else
                        {
                            strPGGetTodaysReleaseAmount = "Exec stp_PGGetTodaysReleaseAmount '" + EscapeSql(strClientId) + "', '" + EscapeSql(strUserGroupID.Trim()) + "', ";
                            strPGGetTodaysReleaseAmount = strPGGetTodaysReleaseAmount + "'" + EscapeSql(strBankId) + "', " + nToday + ", " + nToday + ", '" + EscapeSql(strProductCode) + "' ";
                        }

                        // HDFCS2S limits today's amount to the account in this request by adding
                        // the account number as a parameter.
                        if (bankrequest.BankID == "HDFCS2S")
                        {
                            strPGGetTodaysReleaseAmount = strPGGetTodaysReleaseAmount + ", '" + EscapeSql(bankrequest.FromAccountNo) + "'";
                        }

                        object objTodaysReleaseAmount = df.ExecuteScalar(strPGGetTodaysReleaseAmount, ref nRecordCount, ref stErrMsg);
                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "PGGetTodaysReleaseAmount -> " + Convert.ToString(objTodaysReleaseAmount), "PG");
                        df.CloseConnection();
                        if (nRecordCount != 0)
                        {
                            ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                            return;
                        }

                        double dblAmoutoCompare = 0;

                        // GetBalanceAmount returns the smallest balance over the mapped
                        // periodicities and also sets intPeriodicityToReleaseFrom, which the BOB
                        // step needs.
                        dblAmoutoCompare = GetBalanceAmount(Convert.ToInt32(strProductId));
                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "AvailableBalance1 -> " + Convert.ToString(dblAmoutoCompare), "PG");
                        if (strBankId == "BOB")
                        {
                            GetCashDepositFundsView();
                            GetTodaysReleasableAmount(strClientId, strUserGroupID.Trim(), strBankId);
                            // For BOB the cash deposit is taken out and today's uploaded release
                            // amount added back; a balance of 1000 with 300 deposited and 200
                            // uploaded allows 900.
                            dblAmoutoCompare = dblAmoutoCompare - dblCashDeposit + dblTodaysReleasableAmount;
                        }

                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "bankrequest.Amount -> " + Convert.ToString(bankrequest.Amount), "PG");
                        LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "AvailableBalance2 -> " + Convert.ToString(dblAmoutoCompare), "PG");

                        string strPopupMsg = string.Empty;
                        // The release must fit the available balance. Message code PG39 replaces
                        // the built-in text when it is set.
                        if (bankrequest.Amount > dblAmoutoCompare)
                        {
                            strPopupMsg = "Amount marked for Release is greater than the amount available in the selected product, Please contact Administrator";
                            if (!string.IsNullOrEmpty(MsgManager.GetMsgCodeValue("PG39")))
                            {
                                strPopupMsg = MsgManager.GetMsgCodeValue("PG39");
                            }
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "C", "<script language='javascript'>alert('" + strPopupMsg + "');</script>");
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "D", "<script language='javascript'>window.close();</script>");

                            // BOB, PNBHOLD and AXISHOLD also get the message as plain page text,
                            // besides the alert script.
                            if (bankrequest.BankID == "BOB" || bankrequest.BankID == "PNBHOLD" || bankrequest.BankID == "AXISHOLD")
                            {
                                Response.Write(strPopupMsg);
                            }

                            return;
                        }

                        // The release must also not exceed what was transferred today. A null
                        // result converts to 0, so any positive amount is refused in that case.
                        if (bankrequest.Amount > Convert.ToDouble(objTodaysReleaseAmount))
                        {
                            strPopupMsg = "Amount marked for Release is greater than the amount transferred today, Please contact Administrator";
                            if (!string.IsNullOrEmpty(MsgManager.GetMsgCodeValue("PG40")))
                            {
                                strPopupMsg = MsgManager.GetMsgCodeValue("PG40");
                            }
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "E", "<script language='javascript'>alert('" + strPopupMsg + "');</script>");
                            ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "F", "<script language='javascript'>window.close();</script>");
                            if (bankrequest.BankID == "BOB" || bankrequest.BankID == "PNBHOLD" || bankrequest.BankID == "AXISHOLD")
                            {
                                Response.Write(strPopupMsg);
                            }
                            return;
                        }

                        // INDIANHOLD releases must fit the journal entry for this client and
                        // amount, whose INB and bank reference numbers are copied onto the
                        // request.
                        if (strBankId == "INDIANHOLD")
                        {
                            string strGetIndianJournal = "Exec stp_PGGetJournalNo '" + EscapeSql(strClientId) + "', '" + EscapeSql(strUserGroupID) + "', '" + EscapeSql(strBankId) + "', " + bankrequest.Amount;
                            DataTable dtIndianJournal = df.ExecuteTable(strGetIndianJournal, ref nRecordCount, ref stErrMsg, 0);
                            df.CloseConnection();

                            if (nRecordCount != 0)
                            {
                                ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                                return;
                            }

                            bankrequest.INBRefNo = Convert.ToString(dtIndianJournal.Rows[0]["sINBRefNo"]);
                            bankrequest.EBankRefNo = Convert.ToString(dtIndianJournal.Rows[0]["sBankRefNo"]);
                            double dblAmountForIndian = Convert.ToDouble(dtIndianJournal.Rows[0]["nAmount"]);

                            // A release larger than the journal amount shows message PG06 and
                            // stops.
                            if (bankrequest.Amount > dblAmountForIndian)
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "G", "<script language='javascript'>alert('" + MsgManager.GetMsgCodeValue("PG06") + "');</script>");
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "H", "<script language='javascript'>window.close();</script>");
                                return;
                            }
                        }

                        clsPGFundAllocation objFundAllocForWithdrawal = new clsPGFundAllocation();

                        // The withdrawal is passed as a negative amount, with strProductCode as
                        // both source and target product code.
                        string strResponseFromTaskClass = objFundAllocForWithdrawal.FundWithdrawal(bankrequest.TransactionRefNo, strManagerId, this.strOdinConnection, this.strPGConnection, this.strWAConnection, bankrequest.FromCustomerId, strUserGroupID, strProductCode, strProductCode, -1 * bankrequest.Amount, objUser.OdinUser, objUser.ManagerVersion, Convert.ToInt32(strProductId));

                        // For product code "1" the result must not be "N" and CheckResponse must
                        // also confirm "Y". Other codes fail only on a direct "N".
                        if (strProductCode == "1")
                        {
                            if (strResponseFromTaskClass == "N" || objFundAllocForWithdrawal.CheckResponse(bankrequest.TransactionRefNo, this.strOdinConnection, this.strPGConnection) != "Y")
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "", "1", "PG");
                                strPopupMsg = "Error occurred while withdrawing Amount";
                                if (!string.IsNullOrEmpty(MsgManager.GetMsgCodeValue("PG41")))
                                {
                                    strPopupMsg = MsgManager.GetMsgCodeValue("PG41");
                                }
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "G", "<script language='javascript'>alert('" + strPopupMsg + "');</script>");
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "H", "<script language='javascript'>window.close();</script>");
                                if (bankrequest.BankID == "BOB" || bankrequest.BankID == "AXISHOLD")
                                {
                                    Response.Write(strPopupMsg);
                                }
                                return;
                            }
                        }
                        else
                        {
                            if (strResponseFromTaskClass == "N")
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "", "2", "PG");
                                strPopupMsg = "Error occurred while withdrawing Amount";
                                if (!string.IsNullOrEmpty(MsgManager.GetMsgCodeValue("PG41")))
                                {
                                    strPopupMsg = MsgManager.GetMsgCodeValue("PG41");
                                }
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "I", "<script language='javascript'>alert('" + strPopupMsg + "');</script>");
                                ClientScript.RegisterClientScriptBlock(typeof(ProcessSendData), "J", "<script language='javascript'>window.close();</script>");
                                if (bankrequest.BankID == "BOB" || bankrequest.BankID == "AXISHOLD")
                                {
                                    Response.Write(strPopupMsg);
                                }
                                return;
                            }
                        }
                        
                    }

                    bankrequest.BrokerCode = strBrokerCode;

                    // Extra identifier stored with the bank request: ATOMPG, RAZORPAY, PAYTM and
                    // PAYU store "BANKID-mapped", for example "ATOMPG-X"; TECHVIEW1 and BILL store
                    // only the mapped id; other banks store an empty string.
                    string strTransactionRefNoBankAndMappedBankId = string.Empty;

                    if (bankrequest.BankID.ToUpper() == "ATOMPG")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.BankID + "-" + bankrequest.MappedBankId;
                    }
                    if (bankrequest.BankID.ToUpper() == "TECHVIEW1")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.MappedBankId;
                    }
                    if (bankrequest.BankID.ToUpper() == "BILL")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.MappedBankId;
                    }
                    if (bankrequest.BankID.ToUpper()== "RAZORPAY")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.BankID + "-" + bankrequest.MappedBankId;
                    }
                    if (bankrequest.BankID.ToUpper() == "PAYTM")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.BankID + "-" + bankrequest.MappedBankId;
                    }
                    if (bankrequest.BankID.ToUpper() == "PAYU")
                    {
                        strTransactionRefNoBankAndMappedBankId = bankrequest.BankID + "-" + bankrequest.MappedBankId;
                    }

                    // IOB takes merchant id, sub-merchant name and return URL from the mapping,
                    // and only then asks the request for its token id, which reads those fields.
                    if (bankrequest.BankID == "IOB")
                    {
                        /* Db call to form Merchant Id, User Group Id and Return URL from database on fly for IOB */
                        Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);

                        DataTable dt = new DataTable();

                        if (ConfigManager.XPLAZA_ACTIVE_STATUS.Equals("ON"))
                        {
                            // As in the ATOM branch, XPLAZA ON narrows the lookup by user group.
                            dt = oDB.ExecuteDataSet("stp_GetBankMerchantAndGroupId", strBankId, strProductId, strUserGroupID).Tables[0];
                        }
                        else
                        {
                            dt = oDB.ExecuteDataSet("stp_GetBankMerchantAndGroupId", strBankId, strProductId, "").Tables[0];
                        }


                        if (dt != null && dt.Rows.Count > 0)
                        {
                            bankrequest.AgencyId = Convert.ToString(dt.Rows[0]["sMerchantId"]);
                            bankrequest.SubMerchantId = Convert.ToString(dt.Rows[0]["sMerchantName"]);
                            bankrequest.ReturnURL = Convert.ToString(dt.Rows[0]["sReturnURL"]);

                            bankrequest.IOBTokenId = bankrequest.GetIOBTokenId();
                        }
                    }

                    #endregion

                    // The finished request is written to the gateway log file before any Razorpay
                    // order is created.
                    RequestResponseLog objRequestResponseLog = new RequestResponseLog(PGConfigManager.PG_LOGFILE_PATH);
                    objRequestResponseLog.WriteRequest(bankrequest, strInterfaceType);

                    
                    // Razorpay banks create an order first, so the order id can be stored with the
                    // bank request and sent on with it.
                    if (bankrequest.BankID == "UPIRAZORPAY" || bankrequest.BankID == "RAZORPAY")
                    {
                        try
                        {
                            Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);

                            DataSet ds = new DataSet();

                            
                            ds = oDB.ExecuteDataSet("stp_GetBankProductMappingDetails", strBankId, strProductId, "");                           
                            strRazorPayMemberLoginId = Convert.ToString(ds.Tables[0].Rows[0]["sMemberLoginId"]);
                            strRazorPayMemberPassword = Convert.ToString(ds.Tables[0].Rows[0]["sMemberPassword"]);
                            bankrequest.ProductId = strProductId;
                            strRazorPayMemberPassword = FT.iNetNet.CommonMethods.Decrypting(strRazorPayMemberPassword);
                            // The key and decrypted secret are kept in session, and only the key
                            // is logged.
                            Session["strRazorPayMemberLoginId"] = strRazorPayMemberLoginId;
                            Session["strRazorPayMemberPassword"] = strRazorPayMemberPassword;

                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", "Razorpay Key in Session: " + Convert.ToString(Session["strRazorPayMemberLoginId"]) + " ", "PG");

                            Database oDB_pm = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);

                            DataSet ds_WAGetUserBankDetails = oDB_pm.ExecuteDataSet("stp_WAGetUserBankDetails", strClientId, strUserGroupID, "", strBankAcctNo, strProductId);
                            String strBankName = Convert.ToString(ds_WAGetUserBankDetails.Tables[0].Rows[0]["sBankName"]);
                            // The bank code is looked up by the bank name from the user's bank
                            // details; an empty code means no order is created below.
                            String strBankCode = GetBankDetails(strBankName);

                            String strBankIFSC = Convert.ToString(ds_WAGetUserBankDetails.Tables[0].Rows[0]["sIFSC"]);
                            // An empty mapped key or secret falls back to the configured one.
                            String strRazorPayKey = (String.IsNullOrEmpty(strRazorPayMemberLoginId)) ? PGConfigManager.PG_UPIRAZORPAY_KEY : strRazorPayMemberLoginId;
                            String strRazorPaySecret = (String.IsNullOrEmpty(strRazorPayMemberPassword)) ? PGConfigManager.PG_UPIRAZORPAY_SECRET : strRazorPayMemberPassword;

                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", " BankName " + strBankName + " BankIFSC " + strBankIFSC + " BankAcctNo " + strBankAcctNo + " Razorpay Key in Session: " + Convert.ToString(Session["strRazorPayMemberLoginId"]) + " ", "PG");

                            // Amount is in currency subunits. Hence, 29935 refers to 29935 paise or INR 299.35. 
                            
                            Dictionary<string, object> options = new Dictionary<string, object>();
                            double dblBankAmount = Math.Round((bankrequest.Amount) * 100);
                            // options.Add throws on a repeated key, so each order field is added
                            // exactly once.
                            options.Add("amount", dblBankAmount); 
                            options.Add("currency", bankrequest.Currency);
                            options.Add("receipt", bankrequest.TransactionRefNo);
                            options.Add("payment_capture", 1);

                            // UPIRAZORPAY orders use the upi method and RAZORPAY orders use
                            // netbanking.
                            if (bankrequest.BankID == "UPIRAZORPAY")
                            {
                                options.Add("method", "upi");
                            }
                            else
                            {
                                options.Add("method", "netbanking");
                            }


                            options.Add("account_number", strBankAcctNo);
                            
                            
                            options.Add("bank", strBankCode);

                            // With route mode ON, the full amount goes as a single transfer to an
                            // account code made from the product name, where runs of whitespace
                            // become underscores, so "Equity Cash" gives "Equity_Cash".
                            if (PGConfigManager.PG_RAZORPAY_ROUTE_MODE != null && PGConfigManager.PG_RAZORPAY_ROUTE_MODE == "ON")
                            {
                                String sAccountCode = string.Empty;
                                sAccountCode = strProductName.Trim();
                                if (sAccountCode.Contains(" "))
                                {
                                    sAccountCode = Regex.Replace(strProductName, @"\s+", "_");
                                }
                                ListDictionary transfer1 = new ListDictionary() {
                                { "amount",  dblBankAmount },
                                { "account_code", sAccountCode },
                                { "currency", bankrequest.Currency }
                                };

                                ArrayList transfersArray = new ArrayList();

                                transfersArray.Add(transfer1);

                                options.Add("transfers", transfersArray);

                                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", "Transfer entity: account_code: " + sAccountCode + " :: amount: " + dblBankAmount + " ", "PG");
                            }
                            else
                            {
                                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", "Check Razorpay Route configuration", "PG");
                            }

                            LogWriter.WriteLog("ProcessSendData.aspx","Page_Load", "Amount- " + dblBankAmount + "-Currency-" + bankrequest.Currency + "-TransactionRefNo-" + bankrequest.TransactionRefNo + " strBankCode=" + strBankCode + " ", "PG");
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "UserEmail- " + objUser.Email + "-UserMobileNo-" + objUser.Mobile, "PG");
                            // With no bank code the order is skipped and only logged. The request
                            // goes on without an order id, which is then stored as empty.
                            if (strBankCode == "")
                            {
                                LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load ", "Bank not prsent for Razorpay", "PG");
                            }
                            else
                            {
                                System.Net.ServicePointManager.Expect100Continue = true;
                                // ServicePointManager settings are process-wide, so TLS 1.2
                                // applies to every later outgoing call in the worker process.
                                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                RazorpayClient client = new RazorpayClient(strRazorPayKey, strRazorPaySecret);

                                Razorpay.Api.Order order = client.Order.Create(options);
                                
                                // The Razorpay order id is stored with the bank request and sent
                                // on to the bank page.
                                bankrequest.UPIOrderID = Convert.ToString(order["id"]);
                                bankrequest.UserGroupID = strUserGroupID;

                                // With user-details mode OFF, fixed email and mobile values are
                                // sent instead of the user's own.
                                if (PGConfigManager.PG_RAZORPAY_USERDETAILS_MODE != null && PGConfigManager.PG_RAZORPAY_USERDETAILS_MODE == "OFF")
                                {                                                                      
                                    bankrequest.UserEmail = "xyz@abc.com";
                                    bankrequest.UserMobileNo = "9999999999";
                                }
                                else
                                {
                                    bankrequest.UserEmail = objUser.Email;
                                    bankrequest.UserMobileNo = objUser.Mobile;
                                }

                                bankrequest.BankCode = strBankCode;
                                bankrequest.BankIFSC = strBankIFSC;
                                bankrequest.BankName = strBankName;
                                bankrequest.BankAccNo = strBankAcctNo;
                                bankrequest.Product = strProductName.Trim();
                                bankrequest.MemberLoginId = strRazorPayMemberLoginId;
                                
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString() + " Excp Message: " + ex.Message + " ", "PG");                           
                            // Redirect with true ends the response, so an order failure stops the
                            // request before anything is stored.
                            Response.Redirect("~/PaymentGateway/Error.aspx?ErrStr=" + ex.Message, true);
                        }
                    }

                    if (bankrequest.BankID == "HDFCEPI")
                    {
                        Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                        DataSet ds = new DataSet();

                        ds = oDB.ExecuteDataSet("stp_GetBankProductMappingDetails", strBankId, strProductId, "");

                        // HDFCEPI takes its checksum key from the sMemberLoginId column of the
                        // mapping.
                        bankrequest.ChecksumKey = Convert.ToString(ds.Tables[0].Rows[0]["sMemberLoginId"]);
                        bankrequest.ProductId = strProductId;
                        bankrequest.BankID = strBankId;
                    }

                    // The parameters are positional, so their order must match
                    // stp_InsertBankRequest. EscapeSql returns null for null values, and a null
                    // joined into the text gives an empty quoted string.
                    StringBuilder sInsertBankRequest = new StringBuilder();
                    sInsertBankRequest.Append("Exec stp_InsertBankRequest '" + EscapeSql(strInterfaceType) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.AppId) + "', '" + Convert.ToString(bankrequest.TransactionId) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.AgencyId) + "', '" + EscapeSql(bankrequest.TransactionRefNo) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(strClientId) + "', '" + EscapeSql(bankrequest.FromAccountNo) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.AccountCustId) + "', '" + EscapeSql(bankrequest.ToAccountNo) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.Description) + "', " + bankrequest.Amount + ", ");
                    sInsertBankRequest.Append("" + bankrequest.ServiceCharge + ", '" + EscapeSql(bankrequest.Currency) + "', ");
                    sInsertBankRequest.Append("'" + bankrequest.SuccessFlag + "', '" + bankrequest.FailureFlag + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.BankID) + "', '" + EscapeSql(bankrequest.DateTime) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(strProduct) + "', '" + EscapeSql(strManagerId) + "', '" + EscapeSql(strProductId) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(strUserGroupID) + "', '" + EscapeSql(strBrokerCode) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(strStoredProcedureName) + "', '" + EscapeSql(bankrequest.ExpiryDate) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(strTransactionRefNoBankAndMappedBankId) + "', '" + EscapeSql(bankrequest.INBRefNo) + "', null, ");
                    // The Odin login flag is 1 only when the user both logged in through Odin and
                    // is an Odin user.
                    if (objUser.LoginThroughOdin && objUser.OdinUser)
                    {
                        sInsertBankRequest.Append("1, ");
                    }
                    else
                    {
                        sInsertBankRequest.Append("0, ");
                    }
                    // strStoredProcedureName stays empty in this method, so that parameter is
                    // always stored empty from here.
                    sInsertBankRequest.Append("'" + EscapeSql(strManagerVersion) + "', '" + EscapeSql(bankrequest.AggregatorProductId) + "', ");
                    sInsertBankRequest.Append("'" + EscapeSql(bankrequest.SubMerchantId) + "', '" + EscapeSql(bankrequest.IOBTokenId) + "'");
                    sInsertBankRequest.Append(",'" + EscapeSql(bankrequest.UPIID) + "'");
                    sInsertBankRequest.Append(",'" + EscapeSql(bankrequest.UPIOrderID) + "'");

                    string strInsertBankRequest = sInsertBankRequest.ToString();

                    df.ExecuteQuery(strInsertBankRequest, ref nRecordCount, ref stErrMsg);

                    if (nRecordCount != 0)
                    {
                        ErrorLog(df, "ProcessSendData.aspx", "Page_Load", stErrMsg, "Error.aspx");
                        return;
                    }

                    // The INDIAN checksum is computed after the insert because stp_UpdateCheckSum
                    // updates the row already stored under this reference number.
                    if (bankrequest.BankID.Trim() == "INDIAN")
                    {
                        HandleIndianBank(bankrequest, df);
                    }

                    // UCOHOLDSYNC needs the user's DP id from the Odin database. A missing mapping
                    // is only logged and DPId stays unset.
                    if(strBankId.ToUpper().Trim() == Constants.C_S_BANK_ID_UCOHOLDSYNC)
                    {
                        try
                        {
                            String strSyncHLGetDPID = "Exec stp_GetODINDPGatewayDetails '','" + EscapeSql(strClientId) + "','" + EscapeSql(strUserGroupID) + "'";
                            DataSet dsSyncHLDPIDdetails = dfOdin.ExecuteDataSet(strSyncHLGetDPID, ref nRecordCount, ref stErrMsg);
                            dfOdin.CloseConnection();
                            bankrequest.DPId = Convert.ToString(dsSyncHLDPIDdetails.Tables[0].Rows[0]["nBeneficiaryAccountNumber"]);
                        }
                        catch(Exception)
                        {
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", "DP Details not mapped to the user", "PG");
                        }                        
                    }

                    // Application state is shared by all sessions; it maps this reference number
                    // to its bank id for later pages.
                    Application.Add(bankrequest.TransactionRefNo, bankrequest.BankID);

                    DataSender datasender = new DataSender();

                    // The finished request is kept in session for the pages that take over from
                    // here.
                    Session["bankrequest"] = bankrequest;

                    if (strBankId == "BOB")
                    {
                        try
                        {
                            int nRequestType = (bankrequest.TransactionType == "RELEASE") ? 3 : 2; //2 is Hold; 3 is Release

                            BOBPGRequest bobRequest = new BOBPGRequest();
                            // BOB is sent directly with the amount in paise (×100), and the stored
                            // response is then polled from the database.
                            bobRequest.SendDataToBOBAndUpdatedinDB(strBankId, bankrequest.TransactionRefNo, objUser.UserId, objUser.GroupId, nRequestType, bankrequest.FromAccountNo, bankrequest.Amount * 100, 0, false, bankrequest.AppId, objUser.UserId);
                           
                            DataSet dsResultBOB = GetBOBBankRequestDetails(bankrequest.TransactionRefNo, bankrequest.AppId, strBankId);

                            if (dsResultBOB != null && dsResultBOB.Tables.Count > 0)
                            {
                                NameValueCollection responseCollection = new NameValueCollection();
                                // A response code of "000" is passed through as rescode; any other
                                // code is replaced by its description.
                                if (Convert.ToString(dsResultBOB.Tables[0].Rows[0]["sResponseCode"]) != "000")
                                {
                                    responseCollection["rescode"] = Convert.ToString(dsResultBOB.Tables[0].Rows[0]["sResponseDesc"]);
                                }
                                else
                                {
                                    responseCollection["rescode"] = Convert.ToString(dsResultBOB.Tables[0].Rows[0]["sResponseCode"]);
                                }
                                responseCollection["BlockTranNum"] = Convert.ToString(dsResultBOB.Tables[0].Rows[0]["sTxnRefNo"]);
                                responseCollection["TransactionId"] = Convert.ToString(dsResultBOB.Tables[0].Rows[0]["sTxnRefNo"]);
                                // msgId is "17" plus AppId, so "17P" for a hold and "17N" for a
                                // release.
                                responseCollection["msgId"] = "17" + bankrequest.AppId;

                                new AllBankResponse();
                                // The processed response markup for ResultBOB.aspx, built with the
                                // referring page, is written into this page.
                                Response.Write(iNetNet.CommonMethods.ProcessBankResponse("ResultBOB.aspx", strBankId, responseCollection, Convert.ToString(Request.UrlReferrer)));
                               
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString(), "PG");
                        }
                    }

                   
                    
                    else if (strBankId == "AXISHOLD")
                    {
                        try
                        {
                            int nRequestType = (bankrequest.TransactionType == "RELEASE") ? 3 : 2; //2 is Hold; 3 is Release

                            

                            AXISPGRequest axisPGRequest = new AXISPGRequest();
                            
                            // AXISHOLD follows the BOB flow, passing the product id too, and polls
                            // through the same helper with its own bank id.
                            axisPGRequest.SendDataToAXISAndUpdatedinDB(strBankId, bankrequest.TransactionRefNo, objUser.UserId, objUser.GroupId, nRequestType, bankrequest.FromAccountNo, bankrequest.Amount * 100, 0, false, bankrequest.AppId, objUser.UserId, strProductId);

                            DataSet dsResultAXIS = GetBOBBankRequestDetails(bankrequest.TransactionRefNo, bankrequest.AppId, strBankId);

                            if (dsResultAXIS != null && dsResultAXIS.Tables.Count > 0)
                            {
                                NameValueCollection responseCollection = new NameValueCollection();
                                if (Convert.ToString(dsResultAXIS.Tables[0].Rows[0]["sResponseCode"]) != "000")
                                {
                                    responseCollection["rescode"] = Convert.ToString(dsResultAXIS.Tables[0].Rows[0]["sResponseDesc"]);
                                }
                                else
                                {
                                    responseCollection["rescode"] = Convert.ToString(dsResultAXIS.Tables[0].Rows[0]["sResponseCode"]);
                                }

                                
                                responseCollection["BlockTranNum"] = Convert.ToString(dsResultAXIS.Tables[0].Rows[0]["sTxnRefNo"]);
                                responseCollection["TransactionId"] = Convert.ToString(dsResultAXIS.Tables[0].Rows[0]["sTxnRefNo"]);
                                responseCollection["msgId"] = "17" + bankrequest.AppId;
                                
                                new AllBankResponse();
                                Response.Write(iNetNet.CommonMethods.ProcessBankResponse("ResultAXIS.aspx", strBankId, responseCollection, Convert.ToString(Request.UrlReferrer)));

                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString(), "PG");
                        }
                    }
                    else
                    {
                        // UPI intent is used only for UPIRAZORPAY and UPIHDFC with UPI_Intent "Y",
                        // and then the merchant login id is passed too. Every other bank is sent
                        // with "N" and an empty id.
                        if (strUPIIntent == "Y" && (strBankId == "UPIRAZORPAY" || strBankId == "UPIHDFC"))
                        {
                            // int.Parse throws on a missing or non-numeric BankGroupId, and the
                            // inner catch then logs it.
                            datasender.SendDataToBank(strInterfaceType, strBankId, int.Parse(strBankGroupId), bankrequest, this.Page, Convert.ToString(Session["Interface"]), strUPIIntent, strMemberLoginId);
                        }
                        else
                        {
                            datasender.SendDataToBank(strInterfaceType, strBankId, int.Parse(strBankGroupId), bankrequest, this.Page, Convert.ToString(Session["Interface"]), "N", "");
                        }
                    }

                    df.CloseConnection();
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString(), "PG");
                }

                FT.LogWriter.WriteLog("ProcessSendData.aspx", "001-00-612063 Page_Load End ", "", "PG");
            }

            catch (System.Threading.ThreadAbortException) { }
            catch (Exception ex)
            {
                ErrorLog(df, "ProcessSendData.aspx", "Page_Load", ex.ToString(), "Error.aspx");
            }

            finally
            {
                // Whatever path ended the request, including Response.End, the PG connection is
                // closed here if it is still open.
                if (df.IsConnected) //Status is Open open means connected
                {
                    df.CloseConnection();   //closeconnection() will close the data connection
                }
            }
        }

        #endregion

        #region "Functions And Methods"

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal; "O'Neil"
        /// becomes "O''Neil", and null stays null.
        /// </summary>
        private static string EscapeSql(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        /// <summary>
        /// Draws a new unique id as a reference number: type 12 while the interface is EPI,
        /// otherwise type 9. On failure it logs, redirects to Error.aspx without ending the
        /// response and returns an empty string, so the caller is not stopped.
        /// </summary>
        private String GetTransactionRefNo()
        {
            int nRecordCount = 0;
            String strTransactionRefNo = string.Empty;
            String stErrMsg = string.Empty;
            String strStoreProc = string.Empty;

            int nId;
            if (strInterfaceType == "EPI")
                nId = 12;
            else
                nId = 9;
            
            GenericDBManipulation.DataFetcher df = new GenericDBManipulation.DataFetcher(strPGConnection);
            strStoreProc = "Exec stp_GetUniqueID " + nId;
            Object objUniqueID = df.ExecuteScalar(strStoreProc, ref nRecordCount, ref stErrMsg);
            df.CloseConnection();
            if (nRecordCount != 0)
            {
                ErrorLog(df, "ProcessSendData.aspx", "GetTransactionRefNo", stErrMsg, "Error.aspx");
            }
            else
            {
                strTransactionRefNo = Convert.ToString(objUniqueID);
            }
            return strTransactionRefNo;
        }

        /// <summary>
        /// Weighted byte sum: each ASCII byte times its 1-based position. "AB" gives 65*1 + 66*2 =
        /// 197. Characters outside ASCII are encoded as '?' (63) by ASCIIEncoding, and a long input
        /// can overflow int, which wraps without a checked context.
        /// </summary>
        public int FunCheckSumLogic(string strAppendValue)
        {
            System.Text.ASCIIEncoding Asc = new System.Text.ASCIIEncoding();
            int intLength = Asc.GetByteCount(strAppendValue.ToCharArray(), 0, strAppendValue.Length);
            byte[] arrByte;
            arrByte = new byte[intLength];
            Asc.GetBytes(strAppendValue.ToCharArray(), 0, strAppendValue.Length, arrByte, 0);


            int intValue = 0;
            int intCheckSum = 0;
            for (int iCount = 1; iCount <= arrByte.Length; iCount++)
            {
                intValue = Convert.ToInt32(arrByte[iCount - 1]) * iCount;
                intCheckSum = intCheckSum + intValue;
            }

            return intCheckSum;
        }


        /// <summary>
        /// Returns the next trace number in the pattern of three letters and three digits. The
        /// digits go up first and then the letters roll over from right to left: ABC123 gives
        /// ABC124, ABC999 gives ABD000, ABZ999 gives ACA000, AZZ999 gives BAA000, and ZZZ999 wraps
        /// to AAA000.
        /// </summary>
        private string GetIncrementalPGTraceNo(string strCurrentPGTraceNo)
        {
            string strNextPGTraceNo = string.Empty;

            string strAlphabets = "A|B|C|D|E|F|G|H|I|J|K|L|M|N|O|P|Q|R|S|T|U|V|W|X|Y|Z";
            string[] arrAlphabets = strAlphabets.Split('|');

            // The input needs at least six characters, the first three upper-case A to Z and the
            // next three digits; anything else makes Substring, Convert or the dictionary lookup
            // throw.
            string strAlphaLgc = strCurrentPGTraceNo.Substring(0, 3);
            int nNumericLgc = Convert.ToInt32(strCurrentPGTraceNo.Substring(3, 3));

            nNumericLgc++;

            if (nNumericLgc < 1000)
            {
                // Zero padding: 5 becomes "005", and the last three characters are kept.
                string strNumericLgc = "00" + nNumericLgc.ToString();
                strNextPGTraceNo = strAlphaLgc + (strNumericLgc.Substring(strNumericLgc.Length - 3));
            }
            else
            {
                // Forward and reverse maps between the letters A to Z and 1 to 26, used to step
                // one letter at a time.
                Dictionary<string, int> dicAlphabets = new Dictionary<string, int>();
                Dictionary<int, string> dicAlphabetsR = new Dictionary<int, string>();

                for (int i = 0; i < arrAlphabets.Length; i++)
                {
                    dicAlphabets.Add(arrAlphabets[i], i + 1);
                    dicAlphabetsR.Add(i + 1, arrAlphabets[i]);
                }

                int nAlpha3 = dicAlphabets[strAlphaLgc.Substring(2, 1)];

                if (nAlpha3 != 26)
                {
                    nAlpha3++;
                    strNextPGTraceNo = strAlphaLgc.Substring(0, 2) + dicAlphabetsR[nAlpha3] + "000";
                }
                else
                {
                    nAlpha3 = 1;
                    int nAlpha2 = dicAlphabets[strAlphaLgc.Substring(1, 1)];
                    if (nAlpha2 != 26)
                    {
                        nAlpha2++;
                        strNextPGTraceNo = strAlphaLgc.Substring(0, 1) + dicAlphabetsR[nAlpha2] + dicAlphabetsR[nAlpha3] + "000";
                    }
                    else
                    {
                        nAlpha2 = 1;
                        int nAlpha1 = dicAlphabets[strAlphaLgc.Substring(0, 1)];
                        if (nAlpha1 != 26)
                        {
                            nAlpha1++;
                            strNextPGTraceNo = dicAlphabetsR[nAlpha1] + dicAlphabetsR[nAlpha2] + dicAlphabetsR[nAlpha3] + "000";
                        }
                        else
                        {
                            strNextPGTraceNo = "AAA000";
                        }
                    }
                }

                arrAlphabets = null;
                dicAlphabets = null;
                dicAlphabetsR = null;
            }
            return strNextPGTraceNo;
        }

        /// <summary>
        /// Computes the INDIAN checksum from the bank's return URL and stores it on the existing
        /// bank-request row. A failed URL lookup logs, redirects without ending the response and
        /// returns early.
        /// </summary>
        public void HandleIndianBank(BankRequest bankrequest, GenericDBManipulation.DataFetcher df)
        {
            string strReturnURL = "";
            DataSet dsGetBankURLDetails;
            string strGetBankURLDetails = "EXEC stp_GetBankIDURL '" + EscapeSql(bankrequest.BankID) + "'";
            int nRecordCount = 0;
            string stErrMsg = "";

            dsGetBankURLDetails = df.ExecuteDataSet(strGetBankURLDetails, ref nRecordCount, ref stErrMsg);
            df.CloseConnection();

            if (nRecordCount != 0)
            {
                ErrorLog(df, "ProcessSendData.aspx", "HandleIndianBank", stErrMsg, "Error.aspx");
                return;
            }
            // The first row must exist; an empty result throws, and Page_Load's catch handles it.
            strReturnURL = Convert.ToString(dsGetBankURLDetails.Tables[0].Rows[0]["ReturnURL"]);

            int intCheckSum = 0;
            string strCheckSumData = string.Empty;

            // Fields are joined in this exact order (agency, currency, amount, service charge,
            // reference, date, trimmed return URL), and amounts use the default double formatting,
            // so the bank side must build the same string.
            strCheckSumData = bankrequest.AgencyId + bankrequest.Currency + bankrequest.Amount + bankrequest.ServiceCharge + bankrequest.TransactionRefNo + bankrequest.DateTime + strReturnURL.Trim();

            intCheckSum = FunCheckSumLogic(strCheckSumData);

            bankrequest.CheckSum = Convert.ToString(intCheckSum);

            string strUpdateCheckSum = "Exec stp_UpdateCheckSum " + "'" + EscapeSql(bankrequest.CheckSum) + "', '" + EscapeSql(bankrequest.TransactionRefNo) + "', '" + EscapeSql(bankrequest.BankID) + "'";
            df.ExecuteQuery(strUpdateCheckSum, ref nRecordCount, ref stErrMsg);
            df.CloseConnection();

            if (nRecordCount != 0)
            {
                ErrorLog(df, "ProcessSendData.aspx", "HandleIndianBank", stErrMsg, "Error.aspx");
            }
        }

        /// <summary>
        /// Closes the fetcher's connection, logs the message and redirects without ending the
        /// response. Callers must return themselves to stop further work.
        /// </summary>
        public void ErrorLog(GenericDBManipulation.DataFetcher df, string strPageName, string strMethodName, string strErrMsg, string strRedirectUrl)
        {
            //Insert Error Log
            df.CloseConnection();
            LogWriter.WriteLog(strPageName, strMethodName, strErrMsg, "PG");
            Response.Redirect(strRedirectUrl, false);
        }

        /// <summary>
        /// Stores the user's dealer code and group code in session for CreateFundAllocationRequest.
        /// A failed query or an exception is only logged, leaving any earlier session values as
        /// they were.
        /// </summary>
        void SetOdinInfo(string strUserId, string strGroupId)
        {
            GenericDBManipulation.DataFetcher dfOdin = null;
            try
            {
                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;
                dfOdin = new GenericDBManipulation.DataFetcher(objUser.UserInfo.OMConString);

                string strStoreProc = "";
                int nRecordCountOdin = 0;
                string stErrMsgOdin = "";
                strStoreProc = "Exec stp_GetDealerCodeDetails '" + EscapeSql(strUserId.Trim()) + "', '" + EscapeSql(strGroupId.Trim()) + "'";
                DataTable dtDealerCode = new DataTable();

                dtDealerCode = dfOdin.ExecuteTable(strStoreProc, ref nRecordCountOdin, ref stErrMsgOdin, 0);
                if (nRecordCountOdin == 0)
                {
                    if (dtDealerCode.Rows.Count > 0)
                    {
                        Session["DealerCode"] = Convert.ToString(dtDealerCode.Rows[0]["sDealerCode"]).Trim();
                        Session["GroupCode"] = Convert.ToString(dtDealerCode.Rows[0]["sGroupCode"]).Trim();
                    }
                }
                else
                {
                    LogWriter.WriteLog("ProcessSendData.aspx", "SetOdinInfo", stErrMsgOdin, "PG");
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("ProcessSendData.aspx", "SetOdinInfo", ex.ToString(), "PG");
            }
            finally
            {
                dfOdin.CloseConnection();
            }
        }

        /// <summary>
        /// True only when the manager version is in the integrated list, INTEGRATED_MANAGER_B2 is
        /// ON and RMS_ACTIVE_STATUS is N. Exceptions from the lookup are passed on to the caller.
        /// </summary>
        private static bool CheckForIntegratedManager(string strManagerVersion)
        {
            bool bIsIntegrated = false;
            try
            {
                if (GenericConfigManager.MANAGER_VERSION_INTEGRATED_10X_LIST.ContainsKey(strManagerVersion) && ConfigManager.INTEGRATED_MANAGER_B2 == "ON" && ConfigManager.RMS_ACTIVE_STATUS == "N")
                {
                    bIsIntegrated = true;
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return bIsIntegrated;
        }

            
        /// <summary>
        /// Refreshes the user's stored trading, MF and IPO balances before a release is checked.
        /// Integrated managers read the balances straight from the database; others queue a request
        /// and wait for it to be processed. Failures redirect to Error.aspx without ending the
        /// response, and the caller is not told.
        /// </summary>
        private void CreateFundAllocationRequest(string sUserId,string sGroupId)
        {
            int nLoopCounter = 0;
            try
            {
                string sInputUserId = sUserId.Trim();
                string sInputGroupId = sGroupId.Trim();
               
                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                if (CheckForIntegratedManager(objUser.ManagerVersion))
                {
                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", "Check for Integrated Manager done, and called db directly", "PG");
                    CreateFundAllocationTable(sInputUserId, sInputGroupId);                    
                }
                else
                {
                    SetOdinInfo(sInputUserId, sInputGroupId);

                    string sDealerCode;
                    string sGroupCode;


                    sDealerCode = Convert.ToString(Session["DealerCode"]);
                    sGroupCode = Convert.ToString(Session["GroupCode"]);

                    // The queue request needs both codes; when either is blank nothing is sent and
                    // the stored balances are not refreshed.
                    if (sDealerCode.Trim() != "" && sGroupCode.Trim() != "")
                    {
                        const short iMsgCode = 30180;
                        string sTranReqID = "";
                        const int iRequestType = 7;


                        string sDateTimeinddMMyyHHmmss = System.DateTime.Now.ToString("ddMMyyHHmmss");
                        // Request id is user id, "-7-", then the time as ddMMyyHHmmss, for example
                        // "U1-7-" followed by 12 digits. FormFundAllocationRequest has room for 25
                        // bytes, so a user id longer than 10 characters makes the write fail.
                        sTranReqID = sInputUserId.Trim() + "-" + Convert.ToString(iRequestType) + "-" + sDateTimeinddMMyyHHmmss.Trim();

                        if (sTranReqID.Trim() != "")
                        {
                            string sResult = FormFundAllocationRequest(iMsgCode, sDealerCode, sInputUserId, sGroupCode, sInputGroupId, iRequestType, sTranReqID);

                            if (sResult == "Y")
                            {
                                // PG_FVLOOPS_COUNTER sets the number of polls, each about half a
                                // second. A counter of 0 skips polling and leaves the flag "N",
                                // which counts as no data found.
                                int nCounter = Convert.ToInt32(PGConfigManager.PG_FVLOOPS_COUNTER);
                                string sFlag = "N";

                                try
                                {
                                    for (nLoopCounter = 0; nLoopCounter < nCounter; nLoopCounter++)
                                    {
                                        // "E" means the lookup failed, "Y" means the request was
                                        // processed and the balances can be copied, and anything
                                        // else polls again.
                                        sFlag = CheckTransactionReqID(sTranReqID);

                                        if (sFlag == "E")
                                        {
                                            FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", "Error occurred while processing the request", "PG");
                                            Response.Redirect("Error.aspx", false);
                                            break;
                                        }
                                        else if (sFlag == "Y")
                                        {
                                            sFlag = "Y";
                                            CreateFundAllocationTable(sInputUserId, sInputGroupId);
                                            break;
                                        }
                                        else
                                        {
                                            sFlag = "N";
                                        }
                                    }

                                    if (sFlag == "N")
                                    {
                                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", "No data found", "PG");
                                        Response.Redirect("Error.aspx", false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", ex.ToString(), "PG");
                                    Response.Redirect("Error.aspx", false);
                                }
                            }
                            else
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", "Error occurred while writing queue for Funds View", "PG");
                                Response.Redirect("Error.aspx", false);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationRequest", ex.ToString(), "PG");
                Response.Redirect("Error.aspx", false);
            }
        }

        /// <summary>
        /// Packs the request into a fixed 97-byte binary message: 2-byte message code at offset 7,
        /// dealer code at 24, dealer id at 30, group code at 46, group id at 52, 4-byte request
        /// type at 68 and request id at 72. It returns "Y" once the message is written to the
        /// user's RMS queue and "N" on any exception.
        /// </summary>
        private string FormFundAllocationRequest(short iMsgCode, string sDealerCode, string sDealerID, string sGroupCode, string sGroupID, int iRequestType, string sTranReqID)
        {
            string sQueueWriteFlag = "N";
            try
            {
                // BitConverter writes the number in the machine's byte order, which is
                // little-endian on x86 and x64.
                byte[] vMsgCode = BitConverter.GetBytes(iMsgCode);
                byte[] vDealerCode = Encoding.ASCII.GetBytes(sDealerCode);
                byte[] vDealerId = Encoding.ASCII.GetBytes(sDealerID);
                byte[] vGroupCode = Encoding.ASCII.GetBytes(sGroupCode);
                byte[] vGroupId = Encoding.ASCII.GetBytes(sGroupID);
                byte[] vRequestType = BitConverter.GetBytes(iRequestType);
                byte[] vTranReqID = Encoding.ASCII.GetBytes(sTranReqID);

                byte[] vBuffer = new byte[97];
                // Later copies overwrite earlier ones, so a value longer than the gap to the next
                // offset loses its tail bytes. A copy past byte 96 throws and is returned as "N".
                System.Buffer.BlockCopy(vMsgCode, 0, vBuffer, 7, vMsgCode.Length);
                System.Buffer.BlockCopy(vDealerCode, 0, vBuffer, 24, vDealerCode.Length);
                System.Buffer.BlockCopy(vDealerId, 0, vBuffer, 30, vDealerId.Length);
                System.Buffer.BlockCopy(vGroupCode, 0, vBuffer, 46, vGroupCode.Length);
                System.Buffer.BlockCopy(vGroupId, 0, vBuffer, 52, vGroupId.Length);
                System.Buffer.BlockCopy(vRequestType, 0, vBuffer, 68, vRequestType.Length);
                System.Buffer.BlockCopy(vTranReqID, 0, vBuffer, 72, vTranReqID.Length);

                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                string sQueuePath = objUser.UserInfo.RMSMsmqpath;

                MSMQHandler.QueueWriter objQueueWriter;
                objQueueWriter = new MSMQHandler.QueueWriter(sQueuePath, MSMQHandler.QueueWriter.MessageFormat.Binary, "RMSQSRequestMsg", 80, 0);
                objQueueWriter.WriteQueue(vBuffer);

                FT.LogWriter.WriteLog("ProcessSendData.aspx", "FormFundAllocationRequest", "Request written to queue for Fund Allocation", "PG");
                sQueueWriteFlag = "Y";
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "FormFundAllocationRequest", ex.ToString(), "PG");
                sQueueWriteFlag = "N";
            }
            return sQueueWriteFlag;
        }

        /// <summary>
        /// Polls once, after a 500 ms pause, for the type of the queued request. It returns "Y"
        /// when the type is "1", "N" for anything else including no result, and "E" when the query
        /// or the user lookup fails.
        /// </summary>
        private string CheckTransactionReqID(string sTranReqID)
        {
            string sFlag = "";
            try
            {
                string sStoreProc = "";
                int nRecordCount = 0;
                string sErrorMsg = "";

                System.Threading.Thread.Sleep(500);
                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;
                sStoreProc = "Exec stp_GetTransactionTypeId '" + EscapeSql(sTranReqID.Trim()) + "' ";

                GenericDBManipulation.DataFetcher dfOdin = new GenericDBManipulation.DataFetcher(objUser.UserInfo.OMConString);

                Object objType = dfOdin.ExecuteScalar(sStoreProc, ref nRecordCount, ref sErrorMsg);

                string strType = string.Empty;
                dfOdin.CloseConnection();
                if (nRecordCount == 0)
                {
                    strType = Convert.ToString(objType);
                    if (strType.Trim() == "1")
                        sFlag = "Y";
                    else
                        sFlag = "N";
                }
                else
                {
                    sFlag = "E";
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CheckTransactionReqID", ex.ToString(), "PG");
                sFlag = "E";
            }
            return sFlag;
        }


        /// <summary>
        /// Returns the smallest balance across the product's mapped periodicities and sets
        /// intPeriodicityToReleaseFrom to that row's periodicity. Any failure returns 0, which
        /// makes a later release check refuse the amount.
        /// </summary>
        private double GetBalanceAmount(int intProductId)
        {
            double dblfundsview = 0;
            string sPeriodicityList = string.Empty;

            try
            {
                string strErrMsg = "";

                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                Database oDB = null;

                DataSet objGetMappedPeriodicity;

                oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                objGetMappedPeriodicity = oDB.ExecuteDataSet("stp_GetMappedPeriodicity", intProductId, objUser.ManagerVersion);

                if (objGetMappedPeriodicity != null)
                {
                    for (int iCounter = 0; iCounter < objGetMappedPeriodicity.Tables[0].Rows.Count; iCounter++)
                    {
                        // Periodicity ids become a comma list, so rows 1 and 3 give "1,3"; with no
                        // rows the list becomes "0".
                        sPeriodicityList = sPeriodicityList + objGetMappedPeriodicity.Tables[0].Rows[iCounter]["nPGPeriodicityId"] + ",";
                    }
                }

                DataSet dsDetails = null;               

                sPeriodicityList = ((!string.IsNullOrEmpty(sPeriodicityList)) && sPeriodicityList.Length > 0) ? sPeriodicityList.Remove(sPeriodicityList.Length - 1) : "0"; //if no mapping periodicity whose balance is retrieved is 0                
                
                // IPO (7) and MF (8) read their balance from the PG database, with the product id
                // itself as the periodicity filter. All other products read the RMS funds view
                // from the Odin database.
                if (intProductId != 7 && intProductId != 8)
                {
                    oDB = DatabaseFactory.CreateDatabase(objUser.UserInfo.OMConString, true);
                    dsDetails = oDB.ExecuteDataSet("stp_RMSBasedFundsViewForAll", objUser.UserId, objUser.GroupId);
                }
                else
                {
                    oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                    dsDetails = oDB.ExecuteDataSet("stp_PGGetAvailableProductBalanceForMFIPO", objUser.UserId, objUser.GroupId, intProductId);
                    sPeriodicityList = Convert.ToString(intProductId);

                }


                if (dsDetails != null && dsDetails.Tables[0].Rows.Count > 0)
                {
                    // Column 0 of each row is taken as the periodicity and column 1 as the
                    // balance. Rows (1, 500) and (3, 200) give 200, with periodicity 3 to release
                    // from.
                    DataRow[] drCol = dsDetails.Tables[0].Select("nPeriodicity in (" + sPeriodicityList + ")");

                    if (drCol.Length > 0)
                    {
                        dblfundsview = Convert.ToDouble(drCol[0][1]);
                        intPeriodicityToReleaseFrom = Convert.ToInt64(drCol[0][0]);
                    }

                    for (int i = 0; i < drCol.Length; i++)
                    {
                        if (dblfundsview > Convert.ToDouble(drCol[i][1]))
                        {
                            dblfundsview = Convert.ToDouble(drCol[i][1]);
                            intPeriodicityToReleaseFrom = Convert.ToInt64(drCol[i][0]);
                        }
                    }

                }
                else
                {
                    dblfundsview = 0;
                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetBalanceAmount", strErrMsg.Trim(), "PG");
                }

                dsDetails.Dispose();
                
            }
            catch (Exception ex)
            {
                dblfundsview = 0;
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetBalanceAmount", ex.ToString(), "PG");
            }

            return dblfundsview;
        }

        /// <summary>
        /// Copies the RMS funds-view figures into the trading-balance table, with each amount
        /// multiplied by 100. The "For Trading" row gives MF (column 4, product 8) and IPO (column
        /// 3, product 7); the two transfer/withdrawal labels give the trading balance (column 2,
        /// product 1). Blank cells count as 0, and failures are only logged.
        /// </summary>
        protected void CreateFundAllocationTable(string strUserId, string strGroupId)
        {
            try
            {
                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                Database oDB = DatabaseFactory.CreateDatabase(objUser.UserInfo.OMConString, true);
                DataTable dtRMSLimits = oDB.ExecuteDataSet("stp_RMSBasedStockWatchAndFundsView", strUserId.Trim(), strGroupId.Trim()).Tables[0];

                if (dtRMSLimits != null && dtRMSLimits.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtRMSLimits.Rows)
                    {
                        if (Convert.ToString(dr[1]).Trim() == "For Trading")
                        {
                            double dblBalanceMF = 0;
                            double dblBalanceIPO = 0;

                            if (Convert.ToString(dr[4]).Trim() != "")
                            {
                                dblBalanceMF = Convert.ToDouble(Convert.ToString(dr[4]).Trim());
                            }
                            // The stored value is in hundredths, so 1234.56 is written as about
                            // 123456.
                            dblBalanceMF = dblBalanceMF * 100;

                            if (!UpdateTradingBalance(strUserId, strGroupId, dblBalanceMF, 8))
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationTable", "Error updating MutualFund Balance", "PG");
                            }


                            if (Convert.ToString(dr[3]).Trim() != "")
                            {
                                dblBalanceIPO = Convert.ToDouble(Convert.ToString(dr[3]).Trim());
                            }
                            dblBalanceIPO = dblBalanceIPO * 100;

                            if (!UpdateTradingBalance(strUserId, strGroupId, dblBalanceIPO, 7))
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationTable", "Error updating IPO Balance", "PG");
                            }
                        }

                        if (Convert.ToString(dr[1]).Trim() == "For Transfer to MF/IPO/Withdrawal"
                            || Convert.ToString(dr[1]).Trim() == "For Allocation/Withdrawal")
                        {
                            double dblBalanceTrading = 0;

                            if (Convert.ToString(dr[2]).Trim() != "")
                            {
                                dblBalanceTrading = Convert.ToDouble(Convert.ToString(dr[2]).Trim());
                            }
                            dblBalanceTrading = dblBalanceTrading * 100;

                            if (!UpdateTradingBalance(strUserId, strGroupId, dblBalanceTrading, 1))
                            {
                                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationTable", "Error updating Trading Balance", "PG");
                            }
                        }


                    }
                }
                else
                {
                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationTable", "No records found", "PG");
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "CreateFundAllocationTable", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Runs the same update on the PG database and, for Odin users, on the Odin database. The
        /// returned flag reflects the last database updated, so for an Odin user a PG failure
        /// followed by an Odin success returns true.
        /// </summary>
        protected bool UpdateTradingBalance(string strUserId, string strGroupId, double dblBalanceAmt, int iProductCode)
        {
            bool bUpdate = false;

            try
            {
                string strSPForWithdrawal;
                int nRecordCount = 0;
                string stErrMsg = "";

                strSPForWithdrawal = "Exec stp_PGUpdateTradingBalance " + iProductCode + ",'" + EscapeSql(strUserId.Trim()) + "', " + dblBalanceAmt + ", '" + EscapeSql(strGroupId) + "' ";

                GenericDBManipulation.DataFetcher dfPG = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
                dfPG.ExecuteQuery(strSPForWithdrawal, ref nRecordCount, ref stErrMsg);
                dfPG.CloseConnection();


                if (nRecordCount == 0)
                {
                    bUpdate = true;
                }
                else
                {
                    bUpdate = false;
                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "UpdateTradingBalance", stErrMsg.Trim(), "PG");
                }

                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                if (objUser.OdinUser)
                {
                    GenericDBManipulation.DataFetcher dfOdin = new GenericDBManipulation.DataFetcher(objUser.UserInfo.OMConString);
                    dfOdin.ExecuteQuery(strSPForWithdrawal, ref nRecordCount, ref stErrMsg);
                    dfOdin.CloseConnection();

                    if (nRecordCount == 0)
                    {
                        bUpdate = true;
                    }
                    else
                    {
                        bUpdate = false;
                        FT.LogWriter.WriteLog("ProcessSendData.aspx", "UpdateTradingBalance", stErrMsg.Trim(), "PG");
                    }
                }
            }
            catch (Exception ex)
            {
                bUpdate = false;
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "UpdateTradingBalance", ex.ToString(), "PG");
            }
            return bUpdate;
        }

       
       
        /// <summary>
        /// Polls until the BOB or AXISHOLD request has a stored response, and returns the last
        /// poll's result. An unknown reference number, or an error before polling starts, returns
        /// an empty DataSet with no tables, which callers skip.
        /// </summary>
        private DataSet GetBOBBankRequestDetails(string strTxnRefNo, string strRequestType, string strBankId)
        {
            DataSet dsReturn = new DataSet();

            try
            {
                Database Db = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                DataTable dtGetBankRequestDetails = Db.ExecuteDataSet("stp_GetBankRequestDetails", strBankId, strTxnRefNo, "").Tables[0];


                if ((dtGetBankRequestDetails != null) && (dtGetBankRequestDetails.Rows.Count > 0))
                {
                    string strClientID = Convert.ToString(dtGetBankRequestDetails.Rows[0]["sFromCustId"]);
                    string strGroupID = Convert.ToString(dtGetBankRequestDetails.Rows[0]["sGroupId"]);
                    int nRequestType = 2;

                    // AppId "N" is a release and maps to request type 3; anything else is treated
                    // as a hold, type 2.
                    if (strRequestType == "N")
                    {
                        nRequestType = 3;
                    }

                    int nBobRequestDbPollCount = PGConfigManager.PG_BOB_REQUEST_DBPOLL_COUNT;

                    // At most PG_BOB_REQUEST_DBPOLL_COUNT polls with PG_BOB_REQUEST_SLEEP_INTERVAL
                    // between them; the loop stops without sleeping once bResponseRecd is true. A
                    // count of 5 with 1000 ms therefore waits up to about 5 seconds.
                    for (int nBobRequestLoop = 1; nBobRequestLoop <= nBobRequestDbPollCount; nBobRequestLoop++)
                    {
                        dsReturn = Db.ExecuteDataSet("stp_PGCheckIfBOBRequestProcessed", strBankId, strTxnRefNo, strClientID, strGroupID, nRequestType, false);

                        if (dsReturn != null && dsReturn.Tables.Count > 0)
                        {
                            bool bResponseRecd = false;
                            bResponseRecd = Convert.ToBoolean(dsReturn.Tables[0].Rows[0]["bResponseRecd"]);

                            if (bResponseRecd == true)
                            {
                                break;
                            }
                        }

                        System.Threading.Thread.Sleep(PGConfigManager.PG_BOB_REQUEST_SLEEP_INTERVAL);
                    }
                }

            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetBOBBankRequestDetails", ex.ToString(), "PG");
            }

            return dsReturn;
        }

        /// <summary>
        /// Sets dblCashDeposit for the BOB release check. It asks RMS for a stock-watch refresh of
        /// the market segment of intPeriodicityToReleaseFrom, waits one second, then reads the Cash
        /// Deposit line of the advanced funds view. The value stays 0 when the queue write fails,
        /// no such line exists or an exception occurs.
        /// </summary>
        private void GetCashDepositFundsView()
        {
            DataTable dt_FundsView = null;
            try
            {
                if (objUser == null)
                    objUser = SessionManager.GetLoggedinUser;

                string strOdinConnection = objUser.UserInfo.OMConString;
                string strQueuePath = objUser.UserInfo.RMSMsmqpath;
                string strClientId = objUser.UserId;
                string strGroupId = objUser.GroupId;
                string strClientCode = objUser.UserCode;
                string strGroupCode = objUser.GroupCode;
                const int iRequestToFV = 2; //2-Stock Watch
                int intSegmentId = 0;
                DataView dv = FT.TradingBL.Reports.GetSegmentForMarginReport(objUser.UserInfo.OMConString, strClientId, strGroupId).DefaultView;

                // The segment filter uses the periodicity chosen by GetBalanceAmount. With no
                // matching segment, segment 0 is sent.
                dv.RowFilter = "nPeriodicity = " + intPeriodicityToReleaseFrom;
                DataTable dtMarketSegment = dv.ToTable();

                if (dtMarketSegment != null && dtMarketSegment.Rows.Count > 0)
                {
                    intSegmentId = Convert.ToInt32(dtMarketSegment.Rows[0]["nMarketSegmentId"]);
                }

                string sQueueWriteFlag = FT.TradingBL.Reports.GenerateRMSQSReqForMarginReport(strOdinConnection, strClientId, strGroupId, strClientCode, strGroupCode, strQueuePath,
                   objUser.ManagerVersion, iRequestToFV, 7, intSegmentId, 0);
                if (sQueueWriteFlag == "Y")
                    {
                        System.Threading.Thread.Sleep(1000);

                        dt_FundsView = FT.TradingBL.Reports.GetAdvancedFundsView(strOdinConnection, strClientId, strGroupId, intPeriodicityToReleaseFrom,"");

                        if (dt_FundsView != null && dt_FundsView.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt_FundsView.Rows)
                            {
                                // Only the first row labelled exactly "Cash Deposit" counts, using
                                // its column 2.
                                if (Convert.ToString(dr[1]).Trim() == "Cash Deposit")
                                {
                                    dblCashDeposit = Convert.ToDouble(dr[2]);
                                    break;
                                }
                            }
                        }
                    }
                    FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetCashDepositFundsView - Cash Deposit - " + Convert.ToString(dblCashDeposit), "PG");

                
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetCashDepositFundsView", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Sets dblTodaysReleasableAmount to the release amount uploaded today for the user, group
        /// and bank, using the same yyyyMMdd number for both ends of the range. A null result gives
        /// 0, and an exception leaves the earlier value.
        /// </summary>
        private void GetTodaysReleasableAmount(string strUserId, string strGroupId, string strBankId)
        {
            try
            {
                string sToday;
                int ssMonth, ssDay, ssYear;
                long nToday;
                Database oDB;
                Object objAmount;

                DateTime systemDate = System.DateTime.Now;
                sToday = systemDate.ToString("MM/dd/yyyy");
                ssMonth = Convert.ToInt32(sToday.Substring(0, 2));
                ssDay = Convert.ToInt32(sToday.Substring(3, 2));
                ssYear = Convert.ToInt32(sToday.Substring(6, 4));
                nToday = (ssYear * 100 + ssMonth) * 100 + ssDay;

                oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                objAmount = oDB.ExecuteScalar("stp_PGGetTodaysUploadedReleaseAmount", strUserId, strGroupId.Trim(), strBankId, nToday, nToday);

                dblTodaysReleasableAmount = Convert.ToDouble(objAmount);
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("SendDataPG.aspx", "GetTodaysReleasableAmount", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Returns the UPI application mapping for a product, cached in session under a key ending
        /// with the product text. The first result is cached even when it has no rows. An exception
        /// returns null and nothing is cached.
        /// </summary>
        public DataSet GetPGUPIProductMapping(string strProduct)
        {
            DataSet dsGetPGUPIProductMapping = new DataSet();
            try
            {
                if (Session["dsPGGetUPIApplicationMapping" + strProduct] == null)
                {
                    int nRecordCount = 0;
                    string stErrMsg = string.Empty;
                    GenericDBManipulation.DataFetcher df = new GenericDBManipulation.DataFetcher(strPGConnection);
                    string strGetProductMap;

                    strGetProductMap = "Exec stp_PGGetUPIApplicationMapping '" + EscapeSql(strProduct.ToUpper().Trim()) + "'";

                    dsGetPGUPIProductMapping = df.ExecuteDataSet(strGetProductMap, ref nRecordCount, ref stErrMsg);

                    Session["dsPGGetUPIApplicationMapping" + strProduct] = dsGetPGUPIProductMapping;

                    df.CloseConnection();
                }
                else
                {
                    dsGetPGUPIProductMapping = (DataSet)Session["dsPGGetUPIApplicationMapping" + strProduct];
                }
                return dsGetPGUPIProductMapping;
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "Page_Load", ex.ToString(), "PG");
                dsGetPGUPIProductMapping = null;
                return null;
            }

        }


        /// <summary>
        /// Looks up the Razorpay bank code for a bank name. With PG_RAZORPAY_BANK_CODE_URL set it
        /// POSTs {"queryText": name} as JSON; otherwise it POSTs to the GetBankURI app setting with
        /// the URL-encoded name in the query string and no body. The JSON reply is deserialized and
        /// turned into a string, so a JSON string reply such as "\"X\"" gives X.
        /// </summary>
        protected string GetBankDetails(string strBankName)
        {

            WebProxy wp_GetBankname = null;

            Uri uri;

            HttpWebRequest req = null;
            // These ServicePointManager settings are process-wide and also affect other outgoing
            // requests in the worker process.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            ServicePointManager.DefaultConnectionLimit = 9999;

            String sbank_code = string.Empty;

            if (PGConfigManager.PG_RAZORPAY_BANK_CODE_URL != null && PGConfigManager.PG_RAZORPAY_BANK_CODE_URL != "")
            {

                uri = new Uri(PGConfigManager.PG_RAZORPAY_BANK_CODE_URL);
                req = (HttpWebRequest)WebRequest.Create(uri);
                req.ContentType = "application/json";
                req.Method = "POST";
                if (wp_GetBankname != null)
                {
                    req.Proxy = wp_GetBankname;
                }

                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    string json = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new { queryText = strBankName });
                    streamWriter.Write(json);
                    streamWriter.Close();
                }
            }
            else
            {
                uri = new Uri(System.Configuration.ConfigurationManager.AppSettings["GetBankURI"] + "?BankName=" + HttpUtility.UrlEncode(strBankName));
                req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "POST";
                if (wp_GetBankname != null)
                {
                    req.Proxy = wp_GetBankname;
                }
            }
            HttpWebResponse resp;
            
            // Exceptions from the call or from JSON parsing are not caught here; the Razorpay
            // branch's catch turns them into an Error.aspx redirect.
            resp = (HttpWebResponse)req.GetResponse();
            BinaryReader br = new BinaryReader(resp.GetResponseStream());
            String strResult = String.Empty;

            while (true)
            {
                Byte[] content = br.ReadBytes(4096);
                if (content.Length == 0)
                    break;

                strResult = strResult + Encoding.ASCII.GetString(content);
            }            
            br.Close();
            resp.Close();

            object objJsonResult = JsonConvert.DeserializeObject(strResult);

            sbank_code = Convert.ToString(objJsonResult);

            return sbank_code;

        }

        /// <summary>
        /// Resolves the plain account number when the user's account dictionary cannot be used.
        /// Each bank row for the user and product matches either the plain strBankAcctNo or the MD5
        /// of its number against sBankref, and the last matching row wins. It returns an empty
        /// string when nothing matches or the query fails.
        /// </summary>
        protected String GetBankAccountNo(String sBankref, String sClientId, String sUserGroupID, String sProductId, String strBankAcctNo)
        {
            String sBankAcountNo = string.Empty;
            String sAccountNumber = string.Empty;
            try
            {
                Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);

                DataSet ds_WAGetUserBankDetails = oDB.ExecuteDataSet("stp_WAGetUserBankDetails", sClientId, sUserGroupID, "", "", sProductId);

                
                if (ds_WAGetUserBankDetails.Tables.Count > 0 && ds_WAGetUserBankDetails.Tables[0].Rows.Count > 0)
                { 
                    foreach (DataRow dr in ds_WAGetUserBankDetails.Tables[0].Rows)
                    {
                        sAccountNumber = GenericMethods.CreateMD5(dr["sAccountNo"].ToString());                        
                        if (!string.IsNullOrWhiteSpace(strBankAcctNo) && strBankAcctNo == Convert.ToString(dr["sAccountNo"]))
                        {
                            sBankAcountNo = dr["sAccountNo"].ToString();
                        }
                        else if (!string.IsNullOrWhiteSpace(sBankref) && sBankref == sAccountNumber)
                        {
                            sBankAcountNo = dr["sAccountNo"].ToString();
                        }

                        LogWriter.WriteLog("ProcessSendData.aspx", "GetBankAccountNo - STP", "Ref  " + sBankref  + " BankAccNo " + sBankAcountNo  + " UserId " + sClientId, "PG");
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "GetBankAccountNo", ex.ToString(), "PG");
            }

            return sBankAcountNo;
        }

        /// <summary>
        /// Before a PNBHOLD release, checks that the bank's lien amount for this client equals the
        /// sum of today's stored transactions for the same bank and client. It returns true only on
        /// an exact double match. An empty reply, a failed call or a parse error returns false.
        /// </summary>
        protected bool FetchAndCheckPNBLienUnlienBalance(String strReconcileUrl)
        {
            bool bIsAmountMatched = false;
            try
            {
                HttpWebRequest req = null;
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;

                req = (HttpWebRequest)WebRequest.Create(strReconcileUrl);
                req.Method = "POST";
                req.ContentType = "text/xml";
                req.Accept = "*/*";

                //To Pass as a browser request
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                
                BankRequest oBankRequest = new BankRequest();
                oBankRequest.AgencyId = strMerchantId;
                oBankRequest.FromAccountNo = strBankAcctNo;
                oBankRequest.ClientId = strClientId;

                // The XML body is built by BankRequest.FormXMLString from the merchant id, account
                // number and client id on a separate BankRequest, using the bank group id.
                string _postData = oBankRequest.FormXMLString(strBankGroupId);

                LogWriter.WriteLog("ProcessSendData.aspx", "FetchAndCheckPNBLienUnlienBalance", "CustomLienStatusCheck request: " + _postData, "PG");

                byte[] postBytes = Encoding.UTF8.GetBytes(_postData);

                req.ContentLength = postBytes.Length;
                using (Stream stOut = req.GetRequestStream())
                {
                    stOut.Write(postBytes, 0, postBytes.Length);
                    stOut.Close();
                }

                HttpWebResponse resp;
                resp = (HttpWebResponse)req.GetResponse();
                BinaryReader br = new BinaryReader(resp.GetResponseStream());

                byte[] content;
                string strResult = "";

                while (true)
                {
                    content = br.ReadBytes(4096);
                    if (content.Length == 0)
                        break;

                    strResult = strResult + Encoding.ASCII.GetString(content);
                }
                br.Close();
                resp.Close();



                LogWriter.WriteLog("ProcessSendData.aspx", "FetchAndCheckPNBLienUnlienBalance", "CustomLienStatusCheck response: " + strResult, "PG");
                if(!string.IsNullOrWhiteSpace(strResult))
                {
                    BankResponse objPNBResponse = new BankResponse();
                    // The reply is parsed with message type "9" for this bank, and its Amount is
                    // compared below.
                    objPNBResponse.FromXML(strResult, "9", strBankId);

                    double dblBankReffAmt = 0;
                    string sToday;


                    DateTime systemDate = DateTime.Now;
                    sToday = systemDate.ToString("MM/dd/yyyy");

                    Database oDB_GetTransactionDetails = DatabaseFactory.CreateDatabase(strPGConnection, true);
                    DataSet dsGetTransactionDetails = oDB_GetTransactionDetails.ExecuteDataSet("stp_GetTransactionDetails", sToday, sToday, 2, strBankId, 'N', "", "OFF", oBankRequest.ClientId);
                               
                    if (dsGetTransactionDetails != null && dsGetTransactionDetails.Tables.Count > 0 && dsGetTransactionDetails.Tables[0].Rows.Count > 0)
                    {
                        // Rows for today are summed; a sum of all nulls gives DBNull, which counts
                        // as 0. Bank 500 against rows 200 and 300 matches, and with no rows only a
                        // bank amount of 0 matches.
                        Object oscalar_GetTransactionDetails = dsGetTransactionDetails.Tables[0].Compute("SUM(nAmount)", string.Empty);

                        dblBankReffAmt = (oscalar_GetTransactionDetails == DBNull.Value) ? 0 : Convert.ToDouble(oscalar_GetTransactionDetails);
                    }


                    if (objPNBResponse.Amount == dblBankReffAmt)
                    {
                        bIsAmountMatched = true;
                    }
                }
                
            }
            catch (Exception ex)
            {
                bIsAmountMatched = false;
                FT.LogWriter.WriteLog("ProcessSendData.aspx", "FetchAndCheckPNBLienUnlienBalance", ex.ToString(), "PG");
            }
            return bIsAmountMatched;

        }
        #endregion

    }
}
