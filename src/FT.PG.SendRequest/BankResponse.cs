using System;
using System.Globalization;
using System.Xml;

namespace FT.PG.SendRequest
{
    /// <summary>A bank's XML answer.</summary>
    public class BankResponse
    {
        public double Amount { get; set; }

        /// <summary>Reads the bank's answer; for PNB's lien status (message type 9) the lien it reports.</summary>
        public void FromXML(string strXml, string strMessageType, string strBankId)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(strXml);
            XmlNode node = xd.SelectSingleNode("//LienAmount");
            Amount = node == null ? 0 : Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Constructed by the page before it writes a bank's result.</summary>
    public class AllBankResponse
    {
    }
}
