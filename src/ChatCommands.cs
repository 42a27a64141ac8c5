/*
 * Chat commands that let players check their balance, pay others, buy products and list what they
 * may buy. Each handler reaches the wallet and price data through API.Instance. Buying goes
 * through permission, existence, quantity, price and balance checks in that order, and the wallet
 * is charged only after the product's handler succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using SDTM;

namespace SDTMPaydayLib
{
    public class ChatCommands
    {
        /// <summary>
        /// Each command is registered with its own permission name. Buying also checks a
        /// per-product "paydaylib.buy." permission inside Buy.
        /// </summary>
        public static void Init()
        {
            SDTM.API api = SDTM.API.Instance;
            api.RegisterChatCommand("balance", "Gets your account balance", "!balance - Gets your account balance", Balance, "chatcommand.paydaylib.balance");
            api.RegisterChatCommand("pay", "Pays another player", "!pay <playername> <amount>", Pay, "chatcommand.paydaylib.pay");
            api.RegisterChatCommand("buy", "Buy a product", "!buy <productname>", Buy, "chatcommand.paydaylib.buy");
            api.RegisterChatCommand("listproducts", "Shows the product list", "!listproducts <page>", ListProducts, "chatcommand.paydaylib.listproducts");
        }

        public static void Balance(List<string> _params, ClientInfo _cInfo)
        {
            // Asking for a balance creates a wallet at the starting balance if the player has
            // none.
            int balance = API.Instance.Balance(_cInfo);
            PlayerUtils.SendChatMessageAs(_cInfo, balance.ToString() + " " + COLORS.ColorModName(API.Instance.CurrencyName), COLORS.ColorModName("Balance"));
        }

        public static void Pay(List<string> _params, ClientInfo _cInfo)
        {
            if (_params.Count < 2)
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("!pay <playername> <amount>"), COLORS.ColorModName("Pay"));
                return;
            }

            ClientInfo targetInfo = PlayerUtils.GetClientInfo(_params[0]);
            if(targetInfo != null)
            {
                string amount = _params[1];
                int _amount = -1;
                // On a parse failure TryParse writes 0 over the -1, and Transfer rejects any
                // amount of zero or less. So "!pay name abc" moves nothing.
                int.TryParse(amount, out _amount);

                Log.Out("Transfering "+ _amount.ToString() + " from "+_cInfo.playerName + " to " + targetInfo.playerName);
                // Success messages to both players come from Transfer itself, and a failed
                // transfer sends no chat reply here.
                API.Instance.Transfer(_cInfo, targetInfo, _amount);
            }
            else
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("Player Not Found, or not online."), COLORS.ColorModName("Pay"));
            }
        }

        /// <summary>
        /// The product name is the first parameter and an optional quantity is the second. Each
        /// failed check sends an error and returns before any money moves.
        /// </summary>
        public static void Buy(List<string> _params, ClientInfo _cInfo)
        {
            if (_params.Count == 0)
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("!buy <productname>"), COLORS.ColorModName("Buy"));
                return;
            }

            string permName = "paydaylib.buy." + _params[0];
            if (!SDTM.API.Permissions.isAllowed(_cInfo, permName))
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("You are not allowed to buy that"), COLORS.ColorModName("Buy"));
                return;
            }

            if (!API.Instance._products.ContainsKey(_params[0]))
            {
                // Names found only among the item-stack products pass this check as well.
                if (!API.Instance._itemStackProducts.hasKey(_params[0]))
                {
                    PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("Product not Found"), COLORS.ColorModName("Buy"));
                    return;
                }
                
            }

            int qty = 1;
            // A quantity is read only when exactly two parameters are given. With more parameters,
            // qty stays 1.
            if (_params.Count == 2)
            {
                if (!int.TryParse(_params[1], out qty) || qty < 1)
                {
                    PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("Invalid Quantity"), COLORS.ColorModName("Buy"));
                    return;
                }
            }

            string key = _params[0];
            PaydayProduct product = API.Instance._products[key];

            // MaxCount limits a single purchase, not a player's total purchases.
            if(qty > product.MaxCount)
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("You can only buy " + product.MaxCount.ToString() + " if that"), COLORS.ColorModName("Buy"));
                return;
            }

            int price = API.Instance.GetProductPrice(key);
            // A missing price (-1) or any negative price is reported as not found, which keeps
            // unpriced products off sale.
            if (price < 0)
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("Product not Found"), COLORS.ColorModName("Buy"));
                return;
            }

            // The multiplication is done in long so that a large order cannot wrap around. For
            // example, 100000 times 30000 is 3,000,000,000, which exceeds int.MaxValue
            // (2,147,483,647), so the order is refused.
            long totalCost = (long)price * qty;
            if (totalCost > int.MaxValue)
            {
                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("You do not have enough for that"), COLORS.ColorModName("Buy"));
                return;
            }

            int cost = (int)totalCost;

            if (API.Instance.Balance(_cInfo) < cost)
            {

                PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("You do not have enough for that"), COLORS.ColorModName("Buy"));
                return;
            }

            // The handler runs first and the wallet is charged only if it returns true. A failed
            // delivery therefore costs nothing.
            if (product.OnPurchased(_cInfo, key, qty, cost))
            {
                API.Instance.Subtract(_cInfo, cost);
                PlayerUtils.SendChatMessageAs(_cInfo, "You have bought " + qty.ToString() + " x "+ key, COLORS.ColorModName("Buy"));
                return;
            }

            PlayerUtils.SendChatMessageAs(_cInfo, COLORS.ColorError("Error Buying :" + qty.ToString() + " x " + key), COLORS.ColorModName("Buy"));
        }

        /// <summary>
        /// This lists only the products the caller has permission to buy and that have a price of
        /// zero or more, one chat line each.
        /// </summary>
        public static void ListProducts(List<string> _params, ClientInfo _cInfo)
        {
            Dictionary<string, PaydayProduct> _products = API.Instance._products;

            foreach (KeyValuePair<string, PaydayProduct> p in _products)
            {
                string perm = "paydaylib.buy." + p.Key;
                if (SDTM.API.Permissions.isAllowed(_cInfo, perm))
                {
                    int cost = API.Instance.GetProductPrice(p.Key);
                    if (cost > -1)
                    {

                        PlayerUtils.SendChatMessageAs(_cInfo, cost + " " + COLORS.ColorModName(API.Instance.CurrencyName) + " " + p.Value.Name + COLORS.ColorModName(" - ") + p.Value.Description , COLORS.ColorModName("Products"));
                    }
                }
            }

        }

    }

}
