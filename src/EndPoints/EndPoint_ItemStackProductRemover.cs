/*
 * Serves the admin-only confirmation page for deleting an item-stack product. A GET with "product"
 * shows the page with the name filled in, and a GET without it redirects to the product list. A
 * form post deletes the product from both the stored list and the live registry, saves, and then
 * redirects to the list.
 */
using SDTM;
using SDTM.Servers.HTTP;
using System;
using System.Collections.Generic;
using System.Net;

namespace SDTMPaydayLib.EndPoints
{
    public class EndPoint_ItemStackProductRemover : WWWEndpointProvider
    {
        public EndPoint_ItemStackProductRemover()
        {
            this.acl = new string[] { "admin" };
        }

        public override WWWResponse ProcessRequest(WWWRequest request)
        {
            String html = WWW._templates["paydayitemstackremover"];

            String productName = "";

            if (request.Form.Count > 0)
            {
                productName = request.Form["product"];
                // An unknown name skips the deletion but still redirects, so a repeated post only
                // redirects.
                if (API.Instance._itemStackProducts.hasKey(productName))
                {
                    API.Instance._itemStackProducts.Remove(productName);
                    API.Instance._products.Remove(productName);
                    API.Instance._itemStackProducts.Save();
                }
                return new WWWResponse("/settings/payday/products", 302, null);
            }
            
            if (request._request.QueryString["product"] != null)
            {
                productName = request._request.QueryString["product"];
            }
            else
            {
                return new WWWResponse("/settings/payday/products/", 302, null);
            }

            html = html.Replace("{product_name}", WebUtility.HtmlEncode(productName));
            

            WWWResponse response = new WWWResponse(html, 200, null);
            
            return response;
        }
    }
}
