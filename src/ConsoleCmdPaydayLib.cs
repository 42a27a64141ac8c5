/*
 * An admin console command, "paydaylib" or "pdl", that shows and changes the payday settings and
 * credits player wallets. It resolves the mod's API object and applies the subcommand named by the
 * first parameter. Each setting change goes through the API properties, so it is saved to the
 * config at once.
 */
using System;
using System.Collections.Generic;
using SDTM;

namespace SDTMPaydayLib
{
    public class ConsoleCmdPaydayLib : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "PaydayLib Admin Commands";
        }

        public override string GetHelp()
        {
            return "Usage: \npaydaylib info - Displays the current configuration settings for PaydayLib\n" +
                    "paydaylib reload - Reloads the PaydayLib Config and Player Data\n" +
                    "paydaylib enabletimer - Enables the PaydayLib User Pay Timer\n" +
                    "paydaylib disabletimer - Disables the PaydayLib User Pay Timer\n" +
                    "paydaylib currency <currency_name> - Changes the name of the in game Currency\n" +
                    "paydaylib rate <amount> - Sets the amount of points a player receives each real-world Minute.\n" +
                    "paydaylib startrate <starting_balance> - Sets the amount of points a player recieves the first time they join the server.\n";
        }

        public override string[] GetCommands()
        {
            return new string[] { "paydaylib", "pdl" };
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            // If the mod's API object cannot be resolved, the command returns without any output.
            Mod mod = ModManager.GetMod("7DTMPaydayLib");
            API m = mod.ApiInstance as API;
            if (m == null)
            {
                return;
            }

            if (_params.Count == 0)
            {
                SdtdConsole.Instance.Output(GetHelp());
                return;
            }

            // Subcommands are matched without regard to case. An unknown subcommand produces no
            // output.
            switch (_params[0].ToLower())
            {
                case "info":
                    SdtdConsole.Instance.Output("PaydayLib Settings:");
                    // This line reports Enabled, the mod-wide flag that the enabletimer and
                    // disabletimer subcommands set.
                    SdtdConsole.Instance.Output("\t- Payday Timer Enabled: " + (m.Enabled ? "Yes" : "No"));
                    SdtdConsole.Instance.Output("\t- Payday Timer Rate: " + m.PayRate.ToString() + " " + m.CurrencyName + "/minute");
                    SdtdConsole.Instance.Output("\t- Payday Start Balance: " + m.StartBalance.ToString() + " " + m.CurrencyName);
                    return;
                case "reload":
                    // This re-reads only the config values. If the file fails to load, they stay
                    // as they were.
                    m.LoadConfig();
                    SdtdConsole.Instance.Output("PaydayLib Settings Reloaded:");
                    SdtdConsole.Instance.Output("\t- Enabled: " + (m.Enabled ? "Yes" : "No"));
                    SdtdConsole.Instance.Output("\t- Payday Timer Enabled: " + (m.TimerEnabled ? "Yes" : "No"));
                    SdtdConsole.Instance.Output("\t- Payday Timer Rate: " + (m.PayRate));
                    return;
                case "enabletimer":
                    // Setting Enabled saves the config. While Enabled is false, pay ticks pay
                    // nothing and connects do not start the timer.
                    m.Enabled = true;
                    SdtdConsole.Instance.Output("PaydayLib Player Pay Timer Enabled");
                    return;
                case "disabletimer":
                    m.Enabled = false;
                    SdtdConsole.Instance.Output("PaydayLib Player Pay Timer Disabled");
                    return;
                case "currency":
                    if (_params.Count > 1)
                    {
                        m.CurrencyName = _params[1];
                    }
                    return;
                case "rate":
                    if (_params.Count == 2)
                    {
                        int _newRate = -1;
                        // Exactly two parameters are required. A non-numeric or negative rate is
                        // ignored without a message, while zero is accepted.
                        if (!int.TryParse(_params[1], out _newRate)) _newRate = -1;
                        if (_newRate > -1)
                        {
                            m.PayRate = _newRate;
                            SdtdConsole.Instance.Output("PaydayLib Player Pay Rate set to: " + _newRate + " " + m.CurrencyName + "/minute");
                        }
                    }
                    return;
                case "startrate":
                    if (_params.Count == 2)
                    {
                        int _newRate = -1;
                        if (!int.TryParse(_params[1], out _newRate)) _newRate = -1;
                        if (_newRate > -1)
                        {
                            m.StartBalance = _newRate;
                            SdtdConsole.Instance.Output("PaydayLib Starting Balance set to: " + _newRate + " " + m.CurrencyName);
                        }
                    }
                    return;
            // This expects "credit <player> <amount>". A negative amount is passed straight to
            // Add, which has no lower bound, so it lowers the balance and can take it below zero.
            case "credit":
                    if (_params.Count == 3)
                    {
                        string _pid = _params[1];

                        ClientInfo _cInfo = PlayerUtils.GetClientInfo(_pid);
                        if (_cInfo != null)
                        {
                            int _amount = 0;
                            // A non-numeric amount is ignored without any output.
                            if (int.TryParse(_params[2], out _amount))
                            {
                                if (API.Instance.Add(_cInfo, _amount))
                                {
                                    SdtdConsole.Instance.Output("[Credit] Player Account Credited");
                                }
                                else
                                {
                                    SdtdConsole.Instance.Output("[Credit] Could not Credit Player");
                                }
                            }
                        }
                        else
                        {
                            SdtdConsole.Instance.Output("[Credit] Player not found: " + _pid);
                        }
                    }
                    else
                    {
                        SdtdConsole.Instance.Output("[Credit] Invalid Parameter Count");
                    }
                    return;

            }

        }
    }
}
