/*
 * Serves the admin-only settings page for the payday feature. A form post updates the enable
 * flags, currency name, start balance and pay rate, then saves the configuration. The page is then
 * rendered from the current values whether or not anything changed.
 */
using SDTM;
using SDTM.Servers.HTTP;
using System;
using System.Net;

namespace SDTMPaydayLib.EndPoints
{
    public class EndPoint_Settings : WWWEndpointProvider
    {
        public EndPoint_Settings()
        {
            this.acl = new string[] { "admin" };
        }

        public override WWWResponse ProcessRequest(WWWRequest request)
        {
            String html = WWW._templates["paydaysettings"];

            if (request.Form.Count > 0)
            {
                // A checkbox appears in a post only when ticked, so a missing "payday_enabled" key
                // means the box was cleared.
                if (request.Form.ContainsKey("payday_enabled"))
                {
                    API.Instance.Enabled = true;
                    API.Instance.CurrencyName = request.Form["currency_name"];
                    int start = 0;
                    // A failed parse leaves start at 0, so an empty or non-numeric balance is
                    // saved as 0; the pay rate below behaves the same way.
                    Int32.TryParse(request.Form["start_balance"], out start);
                    API.Instance.StartBalance = start;
                    if (request.Form.ContainsKey("timer_enabled")) {
                        API.Instance.TimerEnabled = true;
                        int rate = 0;
                        Int32.TryParse(request.Form["payday_rate"], out rate);
                        API.Instance.PayRate = rate;
                    }
                    else
                    {
                        API.Instance.TimerEnabled = false;
                    }
                }
                else
                {
                    // With payday off, the timer is also forced off, while the currency, start
                    // balance and rate keep their previous values.
                    API.Instance.Enabled = false;
                    API.Instance.TimerEnabled = false;
                }

                API.Instance.SaveConfig();
            }

            // Booleans are lower-cased to "true" or "false" for the template.
            html = html.Replace("{payday_enabled}",API.Instance.Enabled.ToString().ToLower());
            html = html.Replace("{currency_name}", WebUtility.HtmlEncode(API.Instance.CurrencyName));
            html = html.Replace("{start_balance}", API.Instance.StartBalance.ToString());
            html = html.Replace("{timer_enabled}", API.Instance.TimerEnabled.ToString().ToLower());
            html = html.Replace("{payday_rate}", API.Instance.PayRate.ToString());

            WWWResponse response = new WWWResponse(html, 200, null);
            
            return response;
        }
    }
}
