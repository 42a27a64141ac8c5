/*
 * A sellable product: a name, description, per-purchase maximum and price, plus the handler that
 * delivers it.
 */
using SDTM;

namespace SDTMPaydayLib
{
    public class PaydayProduct
    {
        private string _name;
        private int _maxCount;
        private string _description;
        private int _price;

        /// <summary>
        /// The handler decides whether a purchase went through, and Buy charges only when it
        /// returns true.
        /// </summary>
        private OnProductPurchasedDelegate _handler;

        public string Name
        {
            get { return this._name; }
        }

        public string Description
        {
            get { return this._description; }
        }

        public int MaxCount
        {
            get { return this._maxCount; }
        }

        public int Price
        {
            get { return this._price; }
            set { this._price = value; }
        }

        public PaydayProduct()
        { 
            this._name = "";
            this._maxCount = 0;
            this._description = "";
            this._price = 0;
            // The parameterless constructor installs a handler that always returns false, so such
            // a product can never complete a sale.
            this._handler = emptyDelegate;
        }

        public static bool emptyDelegate(ClientInfo _cInfo, string productName, int qty, int cost)
        {
            return false;
        }

        public PaydayProduct(string name, string description, int maxCount, int defaultAmount, OnProductPurchasedDelegate handler)
        {
            this._name = name;
            this._description = description;
            this._maxCount = maxCount;
            this._price = defaultAmount;
            this._handler = handler;
        }

        /// <summary>
        /// This forwards to the stored handler, passing the quantity and the total cost that Buy
        /// computed.
        /// </summary>
        public bool OnPurchased(ClientInfo _cInfo, string productName, int qty, int cost)
        {
            return this._handler(_cInfo, productName, qty, cost);
        }
    }
}
