/*
 * Exposes the payment gateway's settings as read-through properties that fetch the appSetting on
 * every access. The string properties return null when a key is missing and pass the text through
 * as it stands, so any "Y"/"N" or numeric meaning is left to the callers. The two integer
 * properties convert the text at the moment they are read.
 */
using System;
using System.Configuration;

namespace FT
{
    /// <summary>The gateway's settings: each property is the appSetting of the same name.</summary>
    public static class PGConfigManager
    {
        public static string PG_CLIENTCODE_ENCRYPTION_FLAG { get { return ConfigurationManager.AppSettings["PG_CLIENTCODE_ENCRYPTION_FLAG"]; } }
        public static string MKTSEG_INSTEAD_OF_PRODUCT_IN_PGAGGREGATOR { get { return ConfigurationManager.AppSettings["MKTSEG_INSTEAD_OF_PRODUCT_IN_PGAGGREGATOR"]; } }
        public static string PG_PNB_SERVER { get { return ConfigurationManager.AppSettings["PG_PNB_SERVER"]; } }
        public static string OBC_SERVER_NAME { get { return ConfigurationManager.AppSettings["OBC_SERVER_NAME"]; } }
        public static string PG_ATOM_TRANSTYPE { get { return ConfigurationManager.AppSettings["PG_ATOM_TRANSTYPE"]; } }
        public static string PG_ATOM_NEWREQUESTFORMAT { get { return ConfigurationManager.AppSettings["PG_ATOM_NEWREQUESTFORMAT"]; } }
        public static string PG_ATOM_REQUESTMETHOD { get { return ConfigurationManager.AppSettings["PG_ATOM_REQUESTMETHOD"]; } }
        public static string PG_LIMITS_FLAG { get { return ConfigurationManager.AppSettings["PG_LIMITS_FLAG"]; } }
        public static string PG_LOGFILE_PATH { get { return ConfigurationManager.AppSettings["PG_LOGFILE_PATH"]; } }
        public static string PG_UPIRAZORPAY_KEY { get { return ConfigurationManager.AppSettings["PG_UPIRAZORPAY_KEY"]; } }
        public static string PG_UPIRAZORPAY_SECRET { get { return ConfigurationManager.AppSettings["PG_UPIRAZORPAY_SECRET"]; } }
        public static string PG_RAZORPAY_ROUTE_MODE { get { return ConfigurationManager.AppSettings["PG_RAZORPAY_ROUTE_MODE"]; } }
        public static string PG_RAZORPAY_USERDETAILS_MODE { get { return ConfigurationManager.AppSettings["PG_RAZORPAY_USERDETAILS_MODE"]; } }
        public static string PG_RAZORPAY_BANK_CODE_URL { get { return ConfigurationManager.AppSettings["PG_RAZORPAY_BANK_CODE_URL"]; } }
        public static string PG_FVLOOPS_COUNTER { get { return ConfigurationManager.AppSettings["PG_FVLOOPS_COUNTER"]; } }
        /// <summary>
        /// Convert.ToInt32 turns a missing setting (null) into 0. Text that is not a whole number
        /// throws FormatException each time the property is read.
        /// </summary>
        public static int PG_BOB_REQUEST_DBPOLL_COUNT { get { return Convert.ToInt32(ConfigurationManager.AppSettings["PG_BOB_REQUEST_DBPOLL_COUNT"]); } }
        /// <summary>
        /// Follows the same conversion rules: a missing setting gives 0 and non-numeric text
        /// throws.
        /// </summary>
        public static int PG_BOB_REQUEST_SLEEP_INTERVAL { get { return Convert.ToInt32(ConfigurationManager.AppSettings["PG_BOB_REQUEST_SLEEP_INTERVAL"]); } }
    }
}
