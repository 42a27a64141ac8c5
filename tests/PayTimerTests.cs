/*
 * Runs two stub servers with payday rate 3, sends timed console and chat lines, and checks the
 * !balance chat replies in each server's output: no pay while the timer is disabled or before its
 * first interval, then 3 coins to every online player.
 */
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace PaydayLib.Tests
{
    public class PayTimerTests
    {
        [Fact]
        public void TimerPaysEachOnlinePlayerAndStopsWhenTheLastLeaves()
        {
            Server server = new Server();
            // A second server, whose timer is disabled while it runs, checks that it pays nothing.
            Server disabled = new Server();
            foreach (Server s in new[] { server, disabled })
            {
                s.Write("data/config/paydaylib.xml", "<data><entry key=\"enabled\" value=\"true\"/><entry key=\"payday_timer\" value=\"true\"/><entry key=\"payday_rate\" value=\"3\"/></data>");
                s.Start();
            }
            Stopwatch watch = Stopwatch.StartNew();
            disabled.Send("join carol 1", "pdl disabletimer");
            // Had leaving not stopped the first timer, it would pay at 60 s; the second pays at 65 s.
            server.Send("join bob 1", "leave bob");
            Thread.Sleep(5000);
            server.Send("join bob 1", "join alice 2");
            // Sleeps until 62 s from the start, past 60 s but before the 65 s payment, so bob's
            // balance must still read 0.
            Thread.Sleep(62000 - (int)watch.ElapsedMilliseconds);
            server.Send("say bob !balance");
            // By 69 s the restarted timer has paid once, so bob and alice each expect 3 coins, the
            // configured payday_rate.
            Thread.Sleep(69000 - (int)watch.ElapsedMilliseconds);
            server.Send("say bob !balance", "say alice !balance");
            disabled.Send("say carol !balance");
            // Stop returns the server's output, which the asserts search for the chat replies.
            string disabledOutput = disabled.Stop();
            string output = server.Stop();
            Assert.Contains("Chat to carol from Balance: 0 Coins", disabledOutput);
            Assert.Contains("Chat to bob from Balance: 0 Coins", output);
            Assert.Contains("Chat to bob from Balance: 3 Coins", output);
            Assert.Contains("Chat to alice from Balance: 3 Coins", output);
        }
    }
}
