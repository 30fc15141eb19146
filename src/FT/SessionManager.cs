/*
 * Reads and writes values in the current request's ASP.NET session, so it only works inside a
 * request that has session state.
 */
using System.Web;

namespace FT
{
    public static class SessionManager
    {
        /// <summary>The user kept in Session "NetNetUser", or null.</summary>
        public static FT.TradingBL.User GetLoggedinUser
        {
            // "as" yields null both when the key is absent and when it holds another type.
            get { return HttpContext.Current.Session["NetNetUser"] as FT.TradingBL.User; }
        }

        public static void AddSession(string strName, object objValue)
        {
            HttpContext.Current.Session[strName] = objValue;
        }

        public static void RemoveSession(string strName)
        {
            HttpContext.Current.Session.Remove(strName);
        }
    }
}
