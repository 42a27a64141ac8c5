/*
 * Handles the console command that adds, updates or deletes an item-stack product, keeping the
 * stored _itemStackProducts list and the live _products registry in step. Two arguments mean
 * removal and four mean create-or-update; any other count is rejected before anything is touched.
 * An update saves the raw argument strings first, then registers the product again with
 * API.OnItemStackProductPurchased as its purchase handler.
 */
using SDTM;
using System;
using System.Collections.Generic;

namespace SDTMPaydayLib
{
    public class ConsoleCmdEditItemStackProduct : ConsoleCmdAbstract
    {
        public override string GetDescription()
        {
            return "PaydayLib ItemStack Product Commands";
        }

        public override string GetHelp()
        {
            return "Usage: \npdl_itemproduct <product_name> remove - Removes an Existing Itemstack product\n" +
                   "pdl_itemproduct <product_name> <item_name> <qty> <max_bundles> - Creates or Updates an ItemStack product\n";
        }

        public override string[] GetCommands()
        {
            return new string[]{"pdl_itemproduct", "pdlip" };
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count != 2 && _params.Count != 4)
            {
                SdtdConsole.Instance.Output("[PaydayLib_ItemProduct] Invalid Parameter Count");
                return;
            }

            string productName = _params[0];
            if (_params.Count == 2)
            {
                string param = _params[1];
                // The compare is case-insensitive, so "Remove" or "REMOVE" also delete. When the
                // product name is not in the store, nothing is changed and nothing is printed.
                if (param.ToLower() == "remove")
                {
                    if (API.Instance._itemStackProducts.hasKey(productName))
                    {
                        API.Instance._itemStackProducts.Remove(productName);
                        API.Instance._products.Remove(productName);
                        API.Instance._itemStackProducts.Save();
                        SdtdConsole.Instance.Output("[PaydayLib_ItemProduct] Product '" + productName + "' successfully Removed");
                    }

                }
                else
                {
                    SdtdConsole.Instance.Output("[PaydayLib_ItemProduct] Invalid paramater '" + param + "'");
                }
            }
            else
            {
                string item_name = _params[1];
                string item_qty = _params[2];
                string max_bundles = _params[3];
                // The item name goes in the value slot, the quantity in Param1 and the bundle
                // limit in Param2, all stored as typed; the editor page reads back the same slots.
                API.Instance._itemStackProducts.SetValue(productName, item_name);
                API.Instance._itemStackProducts.SetParam1(productName, item_qty);
                API.Instance._itemStackProducts.SetParam2(productName, max_bundles);
                API.Instance._itemStackProducts.Save();
                int qty = 1;
                int maxBuy = 1;
                // Unparsable numbers fall back to 1 only for registration, while the saved text is
                // kept as typed. For example, "pdlip kit foodCanChili 5 x" stores "x" but
                // registers maxBuy 1 with the description "Gives you 5 x foodCanChili".
                if (!Int32.TryParse(item_qty, out qty)) qty = 1;
                if (!Int32.TryParse(max_bundles, out maxBuy)) maxBuy = 1;

                // Any earlier registry entry is dropped first, so RegisterProduct starts with no
                // entry under this name.
                if (API.Instance._products.ContainsKey(productName)) {
                    API.Instance._products.Remove(productName);
                }

                API.Instance.RegisterProduct(productName, "Gives you " + qty + " x " + item_name, maxBuy, -1, new SDTM.OnProductPurchasedDelegate(API.OnItemStackProductPurchased));
                SdtdConsole.Instance.Output("[PaydayLib_ItemProduct] Product '" + productName + "' added/updated successfully");
            }
        }
    }
}
