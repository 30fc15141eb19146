using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace PGRMS
{
    /// <summary>Records fund withdrawals of releases against the client's product.</summary>
    public class clsPGFundAllocation
    {
        /// <summary>Records the withdrawal (negative amount) in the gateway, and for an ODIN user in ODIN; "Y" when done, "N" when not.
        /// The gateway's withdrawal is committed only once ODIN's is done.</summary>
        public string FundWithdrawal(string strTransactionRefNo, string strManagerId, string strOdinConnection, string strPGConnection, string strWAConnection, string strClientId, string strGroupId, string strFromProductCode, string strToProductCode, double dblAmount, bool bOdinUser, string strManagerVersion, int nProductId)
        {
            // Any exception is logged and answered "N". The open transaction is then disposed
            // uncommitted and rolled back.
            try
            {
                Database oPGDB = DatabaseFactory.CreateDatabase(strPGConnection, true);
                using (DbConnection conn = oPGDB.CreateConnection())
                {
                    conn.Open();
                    using (DbTransaction tran = conn.BeginTransaction())
                    {
                        object objResult = oPGDB.ExecuteScalar(tran, "stp_PGFundWithdrawal", strTransactionRefNo, strClientId, strGroupId, strFromProductCode, dblAmount);
                        if (Convert.ToString(objResult) == "Y" && bOdinUser)
                        {
                            // ODIN's call runs on its own connection, outside tran, so rolling
                            // back the gateway's withdrawal does not undo it.
                            objResult = DatabaseFactory.CreateDatabase(strOdinConnection, true).ExecuteScalar("stp_RMSFundWithdrawal", strTransactionRefNo, strClientId, strGroupId, strFromProductCode, dblAmount);
                        }
                        // For a non-ODIN user the gateway's result alone decides. Returning here
                        // disposes tran uncommitted, which rolls the withdrawal back.
                        if (Convert.ToString(objResult) != "Y")
                            return "N";
                        tran.Commit();
                        return "Y";
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("clsPGFundAllocation", "FundWithdrawal", ex.ToString(), "PG");
                return "N";
            }
        }

        /// <summary>"Y" once the withdrawal of the reference is processed.</summary>
        public string CheckResponse(string strTransactionRefNo, string strOdinConnection, string strPGConnection)
        {
            // Null or DBNull from the procedure comes back as "".
            return Convert.ToString(DatabaseFactory.CreateDatabase(strPGConnection, true).ExecuteScalar("stp_PGCheckFundWithdrawal", strTransactionRefNo));
        }
    }
}
