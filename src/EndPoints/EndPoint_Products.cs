/*
 * Serves the admin-only price list for every registered product. A form post is scanned for fields
 * named "product_" followed by a product key, and each parsed price is written back. The list is
 * then rendered from the registry as one filled copy of the row template per product, and
 * item-stack products link to their editor page.
 */
using SDTM;
using SDTM.Servers.HTTP;
using System;
using System.Net;

namespace SDTMPaydayLib.EndPoints
{
    public class EndPoint_Products : WWWEndpointProvider
    {
        public EndPoint_Products()
        {
            this.acl = new string[] { "admin" };
        }

        public override WWWResponse ProcessRequest(WWWRequest request)
        {
            String html = WWW._templates["paydayproducteditor"];
            String item = WWW._templates["paydayproductitem"];

            if (request.Form.Count > 0)
            {
                foreach (string key in request.Form.Keys)
                {
                    Log.Out(key);
                    if (key.StartsWith("product_", StringComparison.Ordinal))
                    {
                        // Strips the eight-character "product_" prefix, so "product_vip" yields
                        // "vip".
                        string param = key.Substring(8, key.Length - 8);
                    
                        int price = API.Instance.GetProductPrice(param);
                        // A non-numeric value keeps the current price, so the following set writes
                        // the same price back.
                        if (Int32.TryParse(request.Form[key], out int newPrice)) price = newPrice;
                        API.Instance.SetProductPrice(param, price);
                    }
                }
            }

            String replacements_string = "";
            foreach (var pair in API.Instance._products)
            {
                String _item = item;
                if (API.Instance._itemStackProducts.hasKey(pair.Key))
                {
                    // The key is URL-escaped for the query string and then HTML-encoded for the
                    // attribute. The visible text is the product's Name, not its key.
                    _item = _item.Replace("{product_name_link}", "<a href=\"/settings/payday/itemstackeditor?product=" + WebUtility.HtmlEncode(Uri.EscapeDataString(pair.Key)) + "\">" + WebUtility.HtmlEncode(pair.Value.Name) + "</a>");
                }
                else {
                    _item = _item.Replace("{product_name_link}", WebUtility.HtmlEncode(pair.Value.Name));
                }

                _item = _item.Replace("{product_name}", WebUtility.HtmlEncode(pair.Value.Name));
                _item = _item.Replace("{product_description}", WebUtility.HtmlEncode(pair.Value.Description));
                // The price is read after any update above, so the page shows the values just
                // saved.
                _item = _item.Replace("{product_price}", API.Instance.GetProductPrice(pair.Key).ToString());
                replacements_string += _item;

            }
            html = html.Replace("{product_list}", replacements_string);

                WWWResponse response = new WWWResponse(html, 200, null);
            
            return response;
        }
    }
}
