/*
 * Each test drives a whole server session through Server.Run, giving console commands, joins and
 * chat lines in order, and checks the console text it returns. Chat replies appear as "Chat to
 * <player> from <sender>: <text>" and deliveries as "Player <name> received <count> x <item>", the
 * forms printed by PlayerUtils.SendChatMessageAs and GameManager.CollectEntityServer.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace PaydayLib.Tests
{
    public class ChatCommandTests
    {
        [Fact]
        public void BalanceOfANewWalletIsTheStartBalance()
        {
            string output = new Server().Run("pdl startrate 50", "join bob 1", "say bob !balance");
            Assert.Contains("Chat to bob from Balance: 50 Coins", output);
        }

        [Fact]
        public void PayMovesCoinsAndTellsBothPlayers()
        {
            // Both wallets start at 100. Alice pays 30, so alice reads 70 and bob 130. Carol never
            // joined, so the last pay finds no player.
            string output = new Server().Run("pdl startrate 100", "join alice 1", "join bob 2", "say alice !pay bob 30",
                "say alice !balance", "say bob !balance", "say alice !pay carol 5");
            Assert.Contains("Chat to alice from Payday Transfer: Transfer Successful", output);
            Assert.Contains("Chat to bob from Payday Transfer: alice has transfered 30 Coins(s) to your Payday Wallet", output);
            Assert.Contains("Chat to alice from Balance: 70 Coins", output);
            Assert.Contains("Chat to bob from Balance: 130 Coins", output);
            Assert.Contains("Chat to alice from Pay: Player Not Found, or not online.", output);
        }

        [Fact]
        public void BuyDeliversTheItemStackThenCharges()
        {
            // The waterpack product is 10 water, with at most 5 per buy, priced 3. Buying 2
            // delivers one stack of 10 × 2 = 20 and charges 2 × 3 = 6, leaving 100 − 6 = 94.
            string output = new Server().Run("pdlip waterpack water 10 5", "pdlsp waterpack 3", "pdl startrate 100", "join bob 1",
                "say bob !buy waterpack 2", "say bob !balance");
            Assert.Contains("Player bob received 20 x water", output);
            Assert.Contains("Chat to bob from Buy: You have bought 2 x waterpack", output);
            Assert.Contains("Chat to bob from Balance: 94 Coins", output);
        }

        [Fact]
        public void ListProductsShowsPermittedPricedProductsOnly()
        {
            // Everyone may list, but bob is granted only the water and arrows buys. Arrows has no
            // price, and hammer, though priced, has no grant, so water is the one line listed.
            Server server = new Server("* chatcommand.paydaylib.listproducts\nbob paydaylib.buy.water\nbob paydaylib.buy.arrows");
            string output = server.Run("pdlip water water 1 1", "pdlip arrows arrow 5 1", "pdlip hammer hammer 1 1", "pdlsp water 2",
                "pdlsp hammer 9", "join bob 1", "say bob !listproducts");
            Assert.Contains("Chat to bob from Products: 2 Coins water - Gives you 1 x water", output);
            Assert.Single(Regex.Matches(output, "from Products:"));
        }

        [Fact]
        public void AnotherModSellsItsProductThroughItsOwnHandler()
        {
            // The ticket is sold by the extra mod at 7 a unit, and that mod prints its own
            // delivery line. Two tickets cost 14, and 20 − 14 leaves 6.
            string output = new Server(withShopMod: true).Run("pdl startrate 20", "join bob 1", "say bob !listproducts",
                "say bob !buy ticket 2", "say bob !balance");
            Assert.Contains("Chat to bob from Products: 7 Coins ticket - A raffle ticket", output);
            Assert.Contains("ShopMod delivered 2 x ticket to bob for 14", output);
            Assert.Contains("Chat to bob from Balance: 6 Coins", output);
        }

        [Fact]
        public void BuyRefusesAndChargesNothing()
        {
            Server server = new Server("* chatcommand.paydaylib.*\n* paydaylib.buy.water\n* paydaylib.buy.arrows\n* paydaylib.buy.gold\n* paydaylib.buy.ghost");
            // Each buy fails in its own way. Hammer lacks a grant. Ghost has no product and arrows
            // has no price, which gives the two "not Found" replies. Water allows at most 3, and 0
            // is refused. Two waters cost 2 × 40 = 80, more than 50. The item nosuchitem is
            // unknown to ItemUtils. The balance stays at 50.
            string output = server.Run("pdlip water water 1 3", "pdlip arrows arrow 5 1", "pdlip gold nosuchitem 1 1", "pdlip hammer hammer 1 1",
                "pdlsp water 40", "pdlsp gold 1", "pdlsp hammer 1", "pdl startrate 50", "join bob 1",
                "say bob !buy hammer", "say bob !buy ghost", "say bob !buy arrows", "say bob !buy water 4", "say bob !buy water 0",
                "say bob !buy water 2", "say bob !buy gold", "say bob !balance");
            Assert.Contains("from Buy: You are not allowed to buy that", output);
            Assert.Equal(2, Regex.Matches(output, "from Buy: Product not Found").Count);
            Assert.Contains("from Buy: You can only buy 3", output);
            Assert.Contains("from Buy: Invalid Quantity", output);
            Assert.Contains("from Buy: You do not have enough for that", output);
            Assert.Contains("from Buy: Error Buying :1 x gold", output);
            Assert.Contains("Chat to bob from Balance: 50 Coins", output);
        }

        [Fact]
        public void WalletsPricesAndItemStackProductsSurviveANewLoad()
        {
            Server server = new Server();
            server.Run("pdlip pack arrow 5 2", "pdlsp pack 4", "pdl startrate 30", "join bob 1", "say bob !buy pack");
            // In this second Run bob joins again, and it must read back what the first Run saved:
            // 30 − 4 = 26 coins, and a pack that still gives 5 arrows.
            string output = server.Run("join bob 1", "say bob !balance", "say bob !buy pack");
            Assert.Contains("Chat to bob from Balance: 26 Coins", output);
            Assert.Contains("Player bob received 5 x arrow", output);
        }
    }
}
