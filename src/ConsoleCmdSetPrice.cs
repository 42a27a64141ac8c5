/*
 * An admin console command, "pdlsetprice" or "pdlsp", that sets a product's price in the price
 * list and saves it. It takes a name and an integer, and the name does not need to be a registered
 * product.
 */
using System.Collections.Generic;
using SDTM;

namespace SDTMPaydayLib
{
    public class ConsoleCmdSetPrice : ConsoleCmdAbstract
    {
        public override string GetDescription()
        {
            return "Set the price of a PaydayLib Product";
        }

        public override string GetHelp()
        {
            return "Usage: \n" + "/pdlsetprice itemname itemprice - sets the price of \"itemname\" to \"itemprice\"\n";
        }

        public override string[] GetCommands()
        {
            return new string[] { "pdlsetprice", "pdlsp" };
        }

        /// <summary>
        /// Parameters after the second are ignored. Any integer is accepted, and a negative price
        /// takes the product off sale, because Buy refuses it and ListProducts hides it.
        /// </summary>
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count < 2)
            {
                SdtdConsole.Instance.Output("[PaydayLib] Invalid Parameter Count");
                return;
            }

            string itemName = _params[0];
            int itemCost = 0;
            if (int.TryParse(_params[1], out itemCost))
            {
                
                // This returns the result of writing the price file, so a failed write is reported
                // even though the new price is already held in memory.
                if (API.Instance.SetProductPrice(itemName, itemCost))
                {
                    Log.Out("[PaydayLib] Product Price Set: " + itemName + " (" + _params[1] + ")");
                    SdtdConsole.Instance.Output("[PaydayLib] Product Price set: " + itemName + " (" + _params[1] + ")");
                    return;
                }
                else
                {
                    SdtdConsole.Instance.Output("[PaydayLib] Could not Set Product Price");
                    return;
                }
            }
            else
            {
                SdtdConsole.Instance.Output("[PaydayLib] Invalid Amount");
                return;
            }
        }
    }
}
