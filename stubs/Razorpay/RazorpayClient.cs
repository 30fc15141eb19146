// Stand-in for the Razorpay client library: no network; checks the key, secret, amount (whole paise) and currency and
// answers a new order carrying the options, as the payment service would.
using System;
using System.Collections.Generic;

namespace Razorpay.Api
{
    public class Entity
    {
        protected readonly Dictionary<string, object> dicAttributes = new Dictionary<string, object>();

        public object this[string strKey]
        {
            get { return dicAttributes.ContainsKey(strKey) ? dicAttributes[strKey] : null; }
            set { dicAttributes[strKey] = value; }
        }
    }

    public class Order : Entity
    {
        private readonly RazorpayClient objClient;

        public Order(RazorpayClient objClient)
        {
            this.objClient = objClient;
        }

        public Order Create(Dictionary<string, object> options)
        {
            if (string.IsNullOrWhiteSpace(objClient.Key) || string.IsNullOrWhiteSpace(objClient.Secret))
                throw new Exception("Authentication failed");
            double dblAmount;
            if (!options.ContainsKey("amount") || !double.TryParse(Convert.ToString(options["amount"]), out dblAmount) || dblAmount < 100)
                throw new Exception("The amount must be atleast INR 1.00");
            if (Convert.ToDouble(options["amount"]) % 1 != 0)
                throw new Exception("The amount must be an integer");
            if (!options.ContainsKey("currency") || Convert.ToString(options["currency"]) != "INR")
                throw new Exception("The currency is invalid");

            Order order = new Order(objClient);
            foreach (KeyValuePair<string, object> option in options)
                order[option.Key] = option.Value;
            // Only id, entity and status are added to the options here. An order from the Razorpay
            // service also carries fields such as amount_paid, amount_due, attempts and
            // created_at, and reading those here gives null.
            order["id"] = "order_" + Guid.NewGuid().ToString("N").Substring(0, 14);
            order["entity"] = "order";
            order["status"] = "created";
            return order;
        }
    }

    public class RazorpayClient
    {
        public string Key { get; private set; }
        public string Secret { get; private set; }
        public Order Order { get; private set; }

        public RazorpayClient(string strKey, string strSecret)
        {
            Key = strKey;
            Secret = strSecret;
            Order = new Order(this);
        }
    }
}
