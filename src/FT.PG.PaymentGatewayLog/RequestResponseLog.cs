/*
 * Appends one line per request to a daily file, Request_yyyyMMdd.log, in the folder resolved once
 * by the constructor. Each line holds the local time, the interface type and every set field as
 * Key=Value joined by "|", with secret fields shown as ****. The lock is static, so all instances
 * in the process write one line at a time.
 */
using System;
using System.IO;
using System.Linq;
using FT.PG.SendRequest;

namespace FT.PG.PaymentGatewayLog
{
    /// <summary>Appends each request's fields, password and keys masked, to a daily request log in its folder.</summary>
    public class RequestResponseLog
    {
        private static readonly object objLock = new object();
        private readonly string strFolder;

        public RequestResponseLog(string strFolder)
        {
            this.strFolder = ConfigManager.ResolvePath(strFolder);
        }

        public void WriteRequest(BankRequest bankrequest, string strInterfaceType)
        {
            string strLine = DateTime.Now.ToString("HH:mm:ss.fff") + " " + strInterfaceType + " "
                + string.Join("|", bankrequest.Fields().Select(f => f.Key + "=" + (BankRequest.arrSecretFields.Contains(f.Key) ? "****" : f.Value)));
            Directory.CreateDirectory(strFolder);
            lock (objLock)
            {
                File.AppendAllText(Path.Combine(strFolder, "Request_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), strLine + Environment.NewLine);
            }
        }
    }
}
