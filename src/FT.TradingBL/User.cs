/*
 * Loads a trading-site user from the web admin database inside the User constructor, using two
 * stored-procedure calls. The first row of stp_WAGetUserDetails supplies the profile, the ODIN
 * flags, the template id and the comma-separated market segments; when there is no row, these keep
 * their defaults and the segment dictionary stays empty. Every account row from
 * stp_WAGetUserBankDetails is stored under the uppercase hex MD5 of its number, so a caller
 * holding that hash can look up the account number. UserInfo pairs the template id with the ODIN
 * connection string and the RMS queue path taken from configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.TradingBL
{
    public class UserInfo
    {
        public string TemplateId { get; set; }
        public string OMConString { get; set; }
        public string RMSMsmqpath { get; set; }
    }

    /// <summary>The trading site's user, loaded from the web admin database.</summary>
    public class User
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string UserName { get; set; }
        public string UserCode { get; set; }
        public string GroupCode { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string ManagerVersion { get; set; }
        public bool OdinUser { get; set; }
        public bool LoginThroughOdin { get; set; }
        public Dictionary<string, string> MktSegmentsAllowed { get; set; }
        public Dictionary<string, string> UserAccDtls { get; set; }
        public UserInfo UserInfo { get; set; }

        public User(string strUserId, string strGroupId, bool bLoadAccounts, bool bLoadSegments, string strProductId, string strRef)
        {
            UserId = strUserId;
            GroupId = strGroupId;
            MktSegmentsAllowed = new Dictionary<string, string>();
            UserAccDtls = new Dictionary<string, string>();
            // When no ODIN connection string is configured, this line fails with a null reference
            // before any database call.
            UserInfo = new UserInfo { OMConString = ConfigurationManager.ConnectionStrings["ODIN"].ConnectionString, RMSMsmqpath = ConfigManager.RMS_MSMQ_PATH };

            Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            DataTable dtUser = oDB.ExecuteDataSet("stp_WAGetUserDetails", strUserId, strGroupId).Tables[0];
            if (dtUser.Rows.Count > 0)
            {
                DataRow dr = dtUser.Rows[0];
                UserName = Convert.ToString(dr["sUserName"]);
                UserCode = Convert.ToString(dr["sUserCode"]);
                GroupCode = Convert.ToString(dr["sGroupCode"]);
                Mobile = Convert.ToString(dr["sMobile"]);
                Email = Convert.ToString(dr["sEmail"]);
                ManagerVersion = Convert.ToString(dr["sManagerVersion"]);
                // A null bOdinUser or bLoginThroughOdin column makes Convert.ToBoolean throw,
                // which ends the constructor.
                OdinUser = Convert.ToBoolean(dr["bOdinUser"]);
                LoginThroughOdin = Convert.ToBoolean(dr["bLoginThroughOdin"]);
                UserInfo.TemplateId = Convert.ToString(dr["nTemplateId"]);
                // Each segment is trimmed and used as both key and value, so "NSE, BSE,NSE" gives
                // two entries, NSE and BSE; nothing between two commas adds no entry.
                foreach (string strSegment in Convert.ToString(dr["sMktSegmentsAllowed"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    MktSegmentsAllowed[strSegment.Trim()] = strSegment.Trim();
            }

            foreach (DataRow dr in oDB.ExecuteDataSet("stp_WAGetUserBankDetails", strUserId, strGroupId, "", "", strProductId).Tables[0].Rows)
            {
                string strAccountNo = Convert.ToString(dr["sAccountNo"]);
                // Rows with the same account number hash alike and share one entry.
                UserAccDtls[GenericMethods.CreateMD5(strAccountNo)] = strAccountNo;
            }
        }
    }
}
