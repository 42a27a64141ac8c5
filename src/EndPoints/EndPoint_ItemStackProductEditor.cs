/*
 * Serves the admin-only page for editing one item-stack product. A "product" query parameter
 * preloads the stored item, quantity and limit. A form post then overrides those fields, saves
 * them and re-registers the product, much as the console command does. The page is finished by
 * filling template placeholders, including a drop-down of every non-null block name followed by
 * every item name, with the current item preselected.
 */
using SDTM;
using SDTM.Servers.HTTP;
using System;
using System.Collections.Generic;
using System.Net;

namespace SDTMPaydayLib.EndPoints
{
    public class EndPoint_ItemStackProductEditor : WWWEndpointProvider
    {
        public EndPoint_ItemStackProductEditor()
        {
            // Restricts this endpoint to the "admin" access group.
            this.acl = new string[] { "admin" };
        }

        public override WWWResponse ProcessRequest(WWWRequest request)
        {
            String html = WWW._templates["paydayitemstackeditor"];

            String productName = "";
            String itemName = "";
            String itemQty = "";
            String itemMax = "";

            // For a new product, or a name not yet stored, the fields stay empty, so the form
            // renders blank apart from the name.
            if (request._request.QueryString["product"] != null)
            {
                productName = request._request.QueryString["product"];
                if (API.Instance._itemStackProducts.hasKey(productName))
                {
                    itemName = API.Instance._itemStackProducts.GetValue(productName);
                    itemQty = API.Instance._itemStackProducts.GetParam1(productName);
                    itemMax = API.Instance._itemStackProducts.GetParam2(productName);
                }
            }
            // A post takes precedence over the query string: when both arrive, the form values are
            // the ones saved and shown.
            if (request.Form.Count > 0)
            {
                productName = request.Form["product_name"];
                itemName = request.Form["item_name"];
                itemQty = request.Form["item_qty"];
                itemMax = request.Form["item_max"];
                int maxBuy = 1;
                // Only the limit is parsed, so a blank or non-numeric item_max registers a limit
                // of 1 while its raw text is still saved. Unlike the console command, the
                // description uses the quantity text as entered, so "5" yields "Gives you 5 x
                // ...".
                if (!Int32.TryParse(itemMax, out maxBuy)) maxBuy = 1;
                API.Instance._itemStackProducts.SetValue(productName, itemName);
                API.Instance._itemStackProducts.SetParam1(productName, itemQty);
                API.Instance._itemStackProducts.SetParam2(productName, itemMax);
                API.Instance._itemStackProducts.Save();
                
                // The old registry entry is removed first, so registration begins with no entry
                // under this name.
                if (API.Instance._products.ContainsKey(productName)) {
                    API.Instance._products.Remove(productName);
                }

                API.Instance.RegisterProduct(productName, "Gives you " + itemQty + " x " + itemName , maxBuy, -1, new SDTM.OnProductPurchasedDelegate(API.OnItemStackProductPurchased));
            }

            string list_options = "";
            list_options += "<optgroup label=\"Blocks\">";
            foreach (Block block in Block.list)
            {
                if (block != null) {
                    list_options += "<option value=\"" + WebUtility.HtmlEncode(block.GetBlockName()) +"\"";
                    // The raw names are compared, so an option is marked SELECTED only when it
                    // matches the stored item name exactly, case included.
                    if (block.GetBlockName() == itemName)
                    {
                        list_options += " SELECTED";
                    }
                    
                    list_options += ">" + WebUtility.HtmlEncode(block.GetBlockName()) + "</option>";
                }
            }
            list_options += "</optgroup>";
            list_options += "<optgroup label=\"Items\">";
            foreach(string i in SDTM.ItemUtils.Instance.ItemNames)
            {
                list_options += "<option value=\"" + WebUtility.HtmlEncode(i) + "\"";
                if (i == itemName)
                {
                    list_options += " SELECTED";
                }
                list_options += ">" + WebUtility.HtmlEncode(i) + "</option>";
            }
            list_options += "</optgroup>";

            html = html.Replace("{product_name}", WebUtility.HtmlEncode(productName));
            html = html.Replace("{item_name}", WebUtility.HtmlEncode(itemName));
            html = html.Replace("{item_qty}", WebUtility.HtmlEncode(itemQty));
            html = html.Replace("{item_max}", WebUtility.HtmlEncode(itemMax));

            // The option list is inserted without further encoding because each name inside it was
            // already HTML-encoded.
            html = html.Replace("{item_list_options}", list_options);


            WWWResponse response = new WWWResponse(html, 200, null);
            
            return response;
        }
    }
}
