/*
 * Checks a trading-site session against the web admin database and wraps the result in a generic
 * response.
 */
using System;
using FT.Constant;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NetNetSL;

namespace WEBBL
{
    public static class DataFetcher
    {
        /// <summary>Whether the trading site's session id is live.</summary>
        public static WebGenericResponse CheckSession(string strSessionId, string strTemplateId, bool bUpdate, Constants.RequestProduct requestProduct, string strExtra)
        {
            Database oDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            // The product goes as its enum name, for example "PaymentGateway".
            object objLive = oDB.ExecuteScalar("stp_WACheckSession", strSessionId, strTemplateId, requestProduct.ToString());
            // A null scalar becomes false. A "True" or "False" string, or a number, converts as
            // usual.
            return new WebGenericResponse { ResponseStatus = Convert.ToBoolean(objLive) };
        }
    }
}
