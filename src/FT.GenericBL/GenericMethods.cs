using System.Security.Cryptography;
using System.Text;

namespace FT.GenericBL
{
    public static class GenericMethods
    {
        /// <summary>Hex MD5 of the text (the trading site sends Ref as this hash of an account number).</summary>
        public static string CreateMD5(string strInput)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(strInput)))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
