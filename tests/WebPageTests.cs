/*
 * xUnit tests that drive the PaydayLib web settings pages over HTTP, each on a fresh Server with
 * default grants. Every test starts the server, posts or gets pages, then sends console commands
 * and checks the text Stop returns, so both the pages and the server's own state are checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace PaydayLib.Tests
{
    public class WebPageTests
    {
        /// <summary>
        /// Redirects are not followed, so tests can assert on the Redirect status and the Location
        /// header.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        private static Task<string> Get(Server server, string path)
        {
            return client.GetStringAsync(server.Url + path);
        }

        private static Task<HttpResponseMessage> Post(Server server, string path, params string[] fields)
        {
            // Each field is split at '=' into name and value; "product_arrows=" gives an empty
            // value.
            FormUrlEncodedContent form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Split('=')[0], f.Split('=')[1])));
            return client.PostAsync(server.Url + path, form);
        }

        [Fact]
        public async Task SettingsPageSetsTheConfig()
        {
            Server server = new Server();
            server.Start();
            // Checkboxes are sent as "on"; the returned page must echo the saved values.
            string page = await (await Post(server, "/settings/payday/", "payday_enabled=on", "currency_name=Gold", "start_balance=25", "timer_enabled=on", "payday_rate=2")).Content.ReadAsStringAsync();
            Assert.Contains("name=\"currency_name\" value=\"Gold\"", page);
            Assert.Contains("getElementById(\"timer_enabled\").checked = true;", page);
            // Reloading and printing the info checks that the posted values reached the server's
            // config, not only the page.
            server.Send("pdl reload", "pdl info");
            string output = server.Stop();
            Assert.Contains("- Enabled: Yes", output);
            Assert.Contains("- Payday Timer Enabled: Yes", output);
            Assert.Contains("- Payday Timer Rate: 2 Gold/minute", output);
            Assert.Contains("- Payday Start Balance: 25 Gold", output);
        }

        [Fact]
        public async Task ProductsPageListsAndSetsPrices()
        {
            Server server = new Server();
            server.Start();
            // Waiting for the last command's line ensures all prices are set before the page is
            // read.
            server.Send("pdlip water water 1 1", "pdlip arrows arrow 5 1", "pdlsp water 3", "pdlsp arrows 8");
            server.WaitFor("Product Price set: arrows (8)");
            Assert.Contains("name=\"product_water\" value=\"3\"", await Get(server, "/settings/payday/products/"));
            // The empty arrows field is posted, and the later assertion expects arrows to keep its
            // price of 8.
            await Post(server, "/settings/payday/products/", "product_water=5", "product_arrows=");
            // The path without a trailing slash must serve the same page.
            string page = await Get(server, "/settings/payday/products");
            server.Stop();
            Assert.Contains("name=\"product_water\" value=\"5\"", page);
            Assert.Contains("name=\"product_arrows\" value=\"8\"", page);
        }

        [Fact]
        public async Task ItemStackEditorMakesAProductThatBuySells()
        {
            Server server = new Server();
            server.Start();
            // Defines pack as 4 arrows; the later purchase of 2 packs should give 2 x 4 = 8
            // arrows.
            await Post(server, "/settings/payday/itemstackeditor/", "product_name=pack", "item_name=arrow", "item_qty=4", "item_max=2");
            string page = await Get(server, "/settings/payday/itemstackeditor/?product=pack");
            Assert.Contains("name=\"item_qty\" value=\"4\"", page);
            Assert.Contains("<option value=\"arrow\" SELECTED>", page);
            Assert.Contains("<option value=\"woodBlock\">", page);
            // Price 0 lets bob buy without needing a balance.
            server.Send("pdlsp pack 0", "join bob 1", "say bob !buy pack 2");
            Assert.Contains("Player bob received 8 x arrow", server.Stop());
        }

        [Fact]
        public async Task ItemStackRemoverConfirmsThenRemoves()
        {
            Server server = new Server();
            server.Start();
            server.Send("pdlip pack arrow 1 1", "pdlsp pack 1");
            server.WaitFor("Product Price set: pack");
            Assert.Contains("name=\"product\" value=\"pack\"", await Get(server, "/settings/payday/itemstackremover/?product=pack"));
            // Without a product query the remover redirects to the products list.
            Assert.Equal("/settings/payday/products/", (await client.GetAsync(server.Url + "/settings/payday/itemstackremover/")).Headers.Location.ToString());
            // Posting the product confirms the removal, after which buying it must report it not
            // found.
            HttpResponseMessage removed = await Post(server, "/settings/payday/itemstackremover", "product=pack");
            Assert.Equal(HttpStatusCode.Redirect, removed.StatusCode);
            Assert.Equal("/settings/payday/products", removed.Headers.Location.ToString());
            server.Send("join bob 1", "say bob !buy pack");
            Assert.Contains("Chat to bob from Buy: Product not Found", server.Stop());
        }
    }
}
