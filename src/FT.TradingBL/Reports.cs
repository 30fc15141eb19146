/*
 * Wraps three steps of the margin report. Two of them read the client's segments and funds view
 * from the database whose connection string the caller supplies. The third packs a fixed-layout
 * binary request and writes it to an MSMQ queue. The queue writer reports failure only through its
 * "N" result and the log, never through an exception.
 */
using System;
using System.Data;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.TradingBL
{
    public static class Reports
    {
        /// <summary>The client's periodicities with their market segment (nPeriodicity, nMarketSegmentId).</summary>
        public static DataTable GetSegmentForMarginReport(string strOdinConnection, string strClientId, string strGroupId)
        {
            return DatabaseFactory.CreateDatabase(strOdinConnection, true).ExecuteDataSet("stp_GetSegmentForMarginReport", strClientId, strGroupId).Tables[0];
        }

        /// <summary>Writes the margin report request to the RMS queue; "Y" when written.</summary>
        public static string GenerateRMSQSReqForMarginReport(string strOdinConnection, string strClientId, string strGroupId, string strClientCode, string strGroupCode, string strQueuePath, string strManagerVersion, int iRequestType, int iReportType, long nSegmentId, int nExtra)
        {
            try
            {
                // The request id joins the trimmed client id, the report type and a 12-digit local
                // timestamp. For client "C1" and report type 3 this gives "C1-3-" plus 12 digits,
                // 17 characters in all.
                string strReqId = strClientId.Trim() + "-" + iReportType + "-" + DateTime.Now.ToString("ddMMyyHHmmss");
                // The header takes 72 bytes and the request id follows it, so the example above
                // gives an 89-byte buffer. Bytes that are not written stay zero.
                byte[] vBuffer = new byte[72 + strReqId.Length];
                // The two-byte code is written at offsets 7 and 8 in the machine's byte order.
                Buffer.BlockCopy(BitConverter.GetBytes((short)30180), 0, vBuffer, 7, 2);
                // Each text field is ASCII and truncated to its slot: client code up to 6 bytes at
                // 24, client id up to 16 at 30, group code up to 6 at 46, group id up to 16 at 52.
                // Shorter values are zero-padded. A null code writes nothing.
                Encoding.ASCII.GetBytes(strClientCode ?? "", 0, Math.Min((strClientCode ?? "").Length, 6), vBuffer, 24);
                Encoding.ASCII.GetBytes(strClientId, 0, Math.Min(strClientId.Length, 16), vBuffer, 30);
                Encoding.ASCII.GetBytes(strGroupCode ?? "", 0, Math.Min((strGroupCode ?? "").Length, 6), vBuffer, 46);
                Encoding.ASCII.GetBytes(strGroupId, 0, Math.Min(strGroupId.Length, 16), vBuffer, 52);
                // The request type fills bytes 68 to 71 as a four-byte integer.
                Buffer.BlockCopy(BitConverter.GetBytes(iRequestType), 0, vBuffer, 68, 4);
                Encoding.ASCII.GetBytes(strReqId, 0, strReqId.Length, vBuffer, 72);
                new MSMQHandler.QueueWriter(strQueuePath, MSMQHandler.QueueWriter.MessageFormat.Binary, "RMSQSMarginReportMsg", 80, 0).WriteQueue(vBuffer);
                return "Y";
            }
            catch (Exception ex)
            {
                // Any failure, including a null client id or group id or a queue error, is logged
                // and turned into "N".
                LogWriter.WriteLog("Reports", "GenerateRMSQSReqForMarginReport", ex.ToString(), "PG");
                return "N";
            }
        }

        /// <summary>The advanced funds view of a periodicity: description in column 1, amount in column 2.</summary>
        public static DataTable GetAdvancedFundsView(string strOdinConnection, string strClientId, string strGroupId, long nPeriodicity, string strExtra)
        {
            // Returns the first table of the procedure's result for the client, group and
            // periodicity.
            return DatabaseFactory.CreateDatabase(strOdinConnection, true).ExecuteDataSet("stp_GetAdvancedFundsView", strClientId, strGroupId, nPeriodicity).Tables[0];
        }
    }
}
