using SDTM;

/// <summary>
/// Registers the product "ticket" with PaydayLib at game start, with a handler of its own.
/// </summary>
public class ShopMod : ModApiAbstract
{
    public ShopMod()
    {
        SDTM.API.Events.OnBeforeGameStartDone += () => SDTMPaydayLib.API.Instance.RegisterProduct("ticket", "A raffle ticket", 5, 7, Deliver);
    }

    private static bool Deliver(ClientInfo player, string productName, int qty, int cost)
    {
        Log.Out("ShopMod delivered " + qty + " x " + productName + " to " + player.playerName + " for " + cost);
        return true;
    }
}
