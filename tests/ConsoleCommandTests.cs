/*
 * Drives the pdl, pdlsp and pdlip console commands through Server.Run and checks their replies,
 * the wallet they leave and the file they save.
 */
using Xunit;

namespace PaydayLib.Tests
{
    public class ConsoleCommandTests
    {
        [Fact]
        public void PaydayLibCommandChangesAndShowsTheSettings()
        {
            // The timer is enabled when info runs and disabled before reload, so info shows Yes
            // and reload shows No. Bob starts at 20 and is credited 5, giving 25 Gold.
            string output = new Server().Run("pdl currency Gold", "pdl rate 4", "pdl startrate 20", "pdl enabletimer", "pdl info",
                "pdl disabletimer", "join bob 1", "pdl credit bob 5", "pdl credit nobody 5", "say bob !balance", "pdl reload");
            Assert.Contains("Payday Timer Enabled: Yes", output);
            Assert.Contains("Payday Timer Rate: 4 Gold/minute", output);
            Assert.Contains("Payday Start Balance: 20 Gold", output);
            Assert.Contains("[Credit] Player Account Credited", output);
            Assert.Contains("[Credit] Player not found: nobody", output);
            Assert.Contains("Chat to bob from Balance: 25 Gold", output);
            // reload reads back what the commands saved
            Assert.Contains("- Enabled: No", output);
            // The trailing newline stops a longer number that begins with 4 from matching.
            Assert.Contains("- Payday Timer Rate: 4\n", output);
        }

        [Fact]
        public void SetPriceSavesThePrice()
        {
            Server server = new Server();
            string output = server.Run("pdlsp ticket 12", "pdlsp ticket cheap");
            Assert.Contains("[PaydayLib] Product Price set: ticket (12)", output);
            Assert.Contains("[PaydayLib] Invalid Amount", output);
            // The price "cheap" is refused and leaves the saved one alone, so prices.csv under the
            // default world folder holds only ticket,12.
            Assert.Equal("ticket,12", server.Read("data/world/paydaylib/prices.csv").Trim());
        }

        [Fact]
        public void ItemProductCommandAddsUpdatesAndRemoves()
        {
            // The second pdlip replaces pack's item and count. At price 0, buying 2 gives one
            // stack of 3 × 2 = 6 arrows. After remove, the product is gone.
            string output = new Server().Run("pdlip pack water 1 1", "pdlip pack arrow 3 2", "pdlsp pack 0", "join bob 1",
                "say bob !buy pack 2", "pdlip pack remove", "say bob !buy pack");
            Assert.Contains("[PaydayLib_ItemProduct] Product 'pack' added/updated successfully", output);
            Assert.Contains("Player bob received 6 x arrow", output);
            Assert.Contains("[PaydayLib_ItemProduct] Product 'pack' successfully Removed", output);
            Assert.Contains("Chat to bob from Buy: Product not Found", output);
        }
    }
}
