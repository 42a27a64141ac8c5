/*
 * Keeps a per-player currency balance, pays online players on a one-minute timer, and sells named
 * products whose prices live in a separate price list. The constructor loads settings and saved
 * wallets, reads prices, subscribes to game events and registers chat commands and web settings
 * pages. Once the game has started, item-stack products are loaded from mod data and registered
 * like any other product, each with a handler that spawns the items beside the buyer. Wallets are
 * static and shared, and every balance change goes through Add, Subtract or Balance, which lock
 * them. Connect and disconnect events start and stop the shared pay timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDTM;
using System.Data;
using System.IO;
using SDTMPaydayLib.EndPoints;
using System.Timers;

namespace SDTMPaydayLib
{
    public class API : ModApiAbstract
    {
        private bool _enabled = false;
        private string _currencyName = "Credits";
        private int _startingBalance = 0;
        private bool _paydayTimerEnabled = true;
        private int _paydayTimerRate = 1; //coins per minute
        private PriceList _prices;      

        /// <summary>
        /// Products keyed by name. RegisterProduct fills this map, and the chat commands use it to
        /// check, list and sell products.
        /// </summary>
        public Dictionary<string, PaydayProduct> _products = new Dictionary<string, PaydayProduct>();

        /// <summary>
        /// Each key is a product name. The value is the item name, the first parameter is the item
        /// count per unit bought, and the second is the maximum quantity per purchase.
        /// </summary>
        public ModDataXML _itemStackProducts = new ModDataXML("payday/itemstack_products");
       
        /// <summary>
        /// A null value means no pay timer is running. PlayerConnected creates the timer if it is
        /// null, and ClearTimer sets it back to null once nobody is online.
        /// </summary>
        private static System.Timers.Timer paydayTimer;
        /// <summary>
        /// Wallets are keyed by playerId. Each value pairs the player's last known name with the
        /// balance. The field is static, so every API object in the process shares it. The pay
        /// timer runs on a thread-pool thread, so each use of the wallets holds the lock on it.
        /// </summary>
        private static Dictionary<string, KeyValuePair<string, int>> playerWallets = new Dictionary<string, KeyValuePair<string, int>>();

        /// <summary>
        /// Each settings property stores the new value and then calls SaveConfig, so a change is
        /// written out at once. LoadConfig assigns the backing fields directly so that it does not
        /// trigger those writes.
        /// </summary>
        public bool Enabled 
        { 
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                SaveConfig();
            }
        }

        public string CurrencyName 
        { 
            get
            {
                return _currencyName;
            }
            set
            {
                _currencyName = value;
                SaveConfig();
            }
        }

        public bool TimerEnabled 
        {
            get { return _paydayTimerEnabled; }
            set
            {
                _paydayTimerEnabled = value;
                SaveConfig();
            }
        }

        public int PayRate 
        {
            get { return _paydayTimerRate; }
            set
            {
                _paydayTimerRate = value;
                SaveConfig();
            }
        }

        public int StartBalance 
        {
            get { return _startingBalance; }
            set
            {
                _startingBalance = value;
                SaveConfig();
            }
        }
 
       

        /// <summary>
        /// The order matters here: the config must load before the wallets so that StartBalance is
        /// known, and prices are read before any product can be registered against them. Event
        /// handlers are bound to this instance.
        /// </summary>
        public API()
        {
            LoadConfig();
            LoadPlayerData();

            _prices = new PriceList();

            SDTM.API.Events.OnBeforeGameStartDone += new OnBeforeGameStartDoneDelegate(OnBeforeGameStartDone);
            SDTM.API.Events.OnPlayerSpawning += new OnPlayerSpawningDelegate(PlayerConnected);
            SDTM.API.Events.OnPlayerDisconnected += new OnPlayerDisconnectedDelegate(PlayerDisconnected);

            ChatCommands.Init();

            SDTM.Servers.HTTP.EndPointsList.RegisterEndpoint("/settings/payday/", new EndPoint_Settings());
            SDTM.Servers.HTTP.EndPointsList.RegisterEndpoint("/settings/payday/products/", new EndPoint_Products());
            SDTM.Servers.HTTP.EndPointsList.RegisterEndpoint("/settings/payday/itemstackeditor/", new EndPoint_ItemStackProductEditor());
            SDTM.Servers.HTTP.EndPointsList.RegisterEndpoint("/settings/payday/itemstackremover/", new EndPoint_ItemStackProductRemover());
            SDTM.Servers.HTTP.EndPointsList.RegisterSettingsMenu("Payday", "/settings/payday/");
            SDTM.Servers.HTTP.EndPointsList.RegisterSettingsMenu("Payday Products", "/settings/payday/products/");
        }

        /// <summary>
        /// This runs after game start, when the loaded-mods list and the web template table are
        /// available. The five HTML templates are read from the mod's own html folder.
        /// </summary>
        public void OnBeforeGameStartDone()
        {
            LoadItemStackProducts();

            // Finds this mod's folder by scanning the loaded mods for the matching name, and the
            // last match wins. If nothing matches, ModPath stays empty and each template path
            // starts at the directory separator.
            string ModPath = "";

            if (ModPath == "")
            {
                Mod[] _mods = ModManager.GetLoadedMods();
                foreach (Mod _mod in _mods)
                {
                    if (_mod.ModInfo.Name == "7DTMPaydayLib")
                    {
                        ModPath = _mod.Path;
                    }
                }
            }

            SDTM.Servers.HTTP.WWW._templates.Add("paydaysettings", System.IO.File.ReadAllText(ModPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "tpl_settings.html"));
            SDTM.Servers.HTTP.WWW._templates.Add("paydayproducteditor", System.IO.File.ReadAllText(ModPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "tpl_producteditor.html"));
            SDTM.Servers.HTTP.WWW._templates.Add("paydayproductitem", System.IO.File.ReadAllText(ModPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "tpl_productitem.html"));

            SDTM.Servers.HTTP.WWW._templates.Add("paydayitemstackeditor", System.IO.File.ReadAllText(ModPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "tpl_itemstackeditor.html"));
            SDTM.Servers.HTTP.WWW._templates.Add("paydayitemstackremover", System.IO.File.ReadAllText(ModPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "tpl_removeitemstack.html"));


        }

        /// <summary>
        /// Registers one product per stored key. The description is built from the stored count and
        /// item name, for example "Gives you 5 x " followed by the item name.
        /// </summary>
        public void LoadItemStackProducts()
        {
            _itemStackProducts.Load();

            foreach (string key in _itemStackProducts.Keys)
            {
                string item = _itemStackProducts.GetValue(key);
                string amount = _itemStackProducts.GetParam1(key);
                string maxBuy = _itemStackProducts.GetParam2(key);

                int _maxBuy = 1;
                // A missing or non-numeric maximum falls back to 1, so such a product can be
                // bought one unit at a time.
                if (!int.TryParse(maxBuy, out _maxBuy)) _maxBuy = 1;

                // The default price of -1 only applies when no saved price exists. With -1,
                // GetProductPrice makes Buy answer "Product not Found" and ListProducts hides the
                // entry until an admin sets a price.
                RegisterProduct(key, "Gives you "+amount+" x "+item, _maxBuy, -1, OnItemStackProductPurchased);
                SDTM.API.Permissions.RegisterPermission("paydaylib.buy."+key);
            }
        }

        /// <summary>
        /// This is static because it is stored as a delegate, so it reaches stored product data
        /// through Instance. Returning false tells Buy not to charge.
        /// </summary>
        public static bool OnItemStackProductPurchased(ClientInfo _cInfo, string productName, int qty, int cost)
        {
            string item = Instance._itemStackProducts.GetValue(productName);
            string amount = Instance._itemStackProducts.GetParam1(productName);

            int _amount = 1;
            // A missing or non-numeric per-unit count is treated as 1.
            if (!int.TryParse(amount, out _amount)) _amount = 1;

            ClientInfo targetInfo = _cInfo;
            if (targetInfo == null)
            {
                SdtdConsole.Instance.Output("Playername or entity id not found.");
                return false;
            }

            ItemValue itemValue = ItemUtils.Instance.GetItemValue(item);

            // If the item name does not resolve, the method returns false and no items or charges
            // follow.
            if (itemValue == null)
            {
               
                return false;
            }
            else
            {
                // The player entity is looked up by the client's entity id, so the items can spawn
                // at that player's position.
                EntityPlayer entityplayer = GameManager.Instance.World.Players.dict[targetInfo.entityId];

                // The stack size is the per-unit count times the quantity. For example, a count of
                // 5 with a quantity of 3 gives one stack of 15.
                ItemStack itemStack = new ItemStack(itemValue, _amount*qty);
                EntityItem entityItem = (EntityItem)EntityFactory.CreateEntity(new EntityCreationData()
                {
                    entityClass = 3242771,
                    id = EntityFactory.nextEntityID++,
                    itemStack = itemStack.Clone(),
                    pos = entityplayer.GetPosition(),
                    rot = UnityEngine.Vector3.zero,
                    lifetime = 50f,
                    belongsPlayerId = -1
                });
                GameManager.Instance.World.SpawnEntityInWorld(entityItem);
                // The dropped item is handed straight to the buyer rather than left lying on the
                // ground.
                GameManager.Instance.CollectEntityServer(entityItem.entityId, targetInfo.entityId);
                return true;
            }
        }

        /// <summary>
        /// There is no lower or upper bound, so a negative amount lowers the balance and can take
        /// it below zero. Pass doSave false to batch several changes and save once, as the pay tick
        /// does.
        /// </summary>
        public bool Add(ClientInfo player, int amount, bool doSave=true)
        {
            lock (playerWallets)
            {
                ensureWalletExists(player);

                // Balance takes the same lock again. Monitor locks can be re-entered by the same
                // thread, so this nesting does not block.
                int current = this.Balance(player);

                current += amount;

                // The wallet is rebuilt with the player's current name, so a renamed player's
                // stored name is updated on each change.
                KeyValuePair<string, int> wallet = new KeyValuePair<string, int>(player.playerName, current);
                playerWallets[player.playerId] = wallet;
            }

            if (doSave)
            {
                SavePlayerWallets();
            }

            return true;
        }

        /// <summary>
        /// This refuses to go below zero. For example, with a balance of 40, subtracting 50 returns
        /// false and leaves the balance unchanged and unsaved.
        /// </summary>
        public bool Subtract(ClientInfo player, int amount, bool doSave=true)
        {
            lock (playerWallets)
            {
                ensureWalletExists(player);

                int current = this.Balance(player);

                // This early return inside the lock exits the method, so the save below is skipped
                // when funds are short.
                if (current < amount)
                {
                    return false;
                }

                current -= amount;

                KeyValuePair<string, int> wallet = new KeyValuePair<string, int>(player.playerName, current);
                playerWallets[player.playerId] = wallet;
            }

            if (doSave)
            {
                SavePlayerWallets();
            }

            return true;
        }

        /// <summary>
        /// The transfer is done as a subtract followed by an add, and each step saves on its own. A
        /// zero or negative amount is rejected before any wallet is touched.
        /// </summary>
        public bool Transfer(ClientInfo sourcePlayer, ClientInfo targetPlayer, int amount)
        {           
            if (amount <= 0)
            {
                return false;
            }

            if (this.Subtract(sourcePlayer, amount))
            {
                Log.Out("Subtracted " + amount.ToString() + " from " + sourcePlayer.playerName);
                if (this.Add(targetPlayer, amount))
                {
                    Log.Out("Added " + amount.ToString() + " to " + targetPlayer.playerName);
                    PlayerUtils.SendChatMessageAs(sourcePlayer, "Transfer Successful", COLORS.MODNAME + "Payday Transfer" + COLORS.DEFAULT);
                    PlayerUtils.SendChatMessageAs(targetPlayer, sourcePlayer.playerName + " has transfered " + amount + " " + this.CurrencyName + "(s) to your Payday Wallet", COLORS.MODNAME + "Payday Transfer" + COLORS.DEFAULT);
                    return true;
                }
                // If crediting the target fails, the amount is added back to the sender, and the
                // transfer still reports false.
                if (this.Add(sourcePlayer, amount))
                {
                    Log.Out("Added " + amount.ToString() + " to " + sourcePlayer.playerName);
                    return false;
                }
                Log.Error("REFUND FAILED: (Amount: " + amount.ToString() + ")" + sourcePlayer.playerId + ":" + sourcePlayer.playerName);
            }

            return false;
        }

        /// <summary>
        /// Looking up a balance creates a wallet holding the starting balance if the player has
        /// none, so a first query is never missing.
        /// </summary>
        public int Balance(ClientInfo player)
        {
            lock (playerWallets)
            {
                ensureWalletExists(player);

                KeyValuePair<string, int> wallet = playerWallets[player.playerId];
                return wallet.Value;
            }
        }
       
        /// <summary>
        /// A duplicate name returns false and keeps the first registration and handler. A price
        /// already saved for the name is kept, so defaultAmount only seeds new entries.
        /// </summary>
        public bool RegisterProduct(string name, string description, int maxCount, int defaultAmount, OnProductPurchasedDelegate handler)
        {
            if (!Instance._products.ContainsKey(name))
            {
                PaydayProduct product = new PaydayProduct(name, description, maxCount, defaultAmount, handler);
                Instance._products.Add(name, product);

                if (!_prices.ItemHasPrice(name))
                {
                    _prices.SetItemAmount(name, defaultAmount);
                }

                SDTM.API.Permissions.RegisterPermission("paydaylib.buy." + name);

                return true;
            }

            return false;
        }


        public bool HasProductPrice(string productName)
        {
            return _prices.ItemHasPrice(productName);
        }

        public bool SetProductPrice(string productName, int amount)
        {
            return _prices.SetItemAmount(productName, amount);
        }

        /// <summary>
        /// This returns -1 when the product has no price. Buy and ListProducts treat any negative
        /// price as not for sale.
        /// </summary>
        public int GetProductPrice(string productName)
        {
            return _prices.GetItemAmount(productName);
        }



        /// <summary>
        /// The 60000 ms interval is one minute, and AutoReset repeats it, so PayRate is paid per
        /// minute. Nothing is created while TimerEnabled is false.
        /// </summary>
        private void SetTimer()
        {
            if (TimerEnabled)
            {
                paydayTimer = new System.Timers.Timer(60000);
                paydayTimer.Elapsed += OnTimedEvent;
                paydayTimer.AutoReset = true;
                paydayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// This disposes the timer and sets the field to null, so the next PlayerConnected can
        /// create a fresh one.
        /// </summary>
        private void ClearTimer()
        {
            paydayTimer.Stop();
            paydayTimer.Dispose();
            paydayTimer = null;
        }

        /// <summary>
        /// This only acts while the mod is enabled. It starts the shared timer on the first connect
        /// and saves wallets.
        /// </summary>
        public void PlayerConnected(EntityPlayer Player)
        {
            if (this.Enabled)
            {


                if (paydayTimer == null)
                {
                    this.SetTimer();
                }
                SavePlayerWallets();

            }
        }

        /// <summary>
        /// When the online list is empty, the timer is stopped so no ticks run on an empty server.
        /// </summary>
        public void PlayerDisconnected(EntityPlayer player)
        {
            List<EntityPlayer> _players = PlayerUtils.GetOnlinePlayers();

            if (_players.Count == 0)
            {
                if (paydayTimer != null)
                {
                    this.ClearTimer();
                }
            }

        }
 
        /// <summary>
        /// If the file fails to load, every setting keeps its current value. An empty currency name
        /// becomes "Coins".
        /// </summary>
        public void LoadConfig()
        {
            XMLConfig config = new XMLConfig("paydaylib");

            if (!config.Load())
            {
                Log.Out("Could not Load 7DTMPaydayLib config");
                return;
            }
            
            this._currencyName = config.Get("currency_name");
            if (this._currencyName == "")
            {
                this._currencyName = "Coins";
            }

            this._enabled = config.Get("enabled").ToLower() == "true";
            this._paydayTimerEnabled = config.Get("payday_timer").ToLower() == "true";

            string _payRate = config.Get("payday_rate");
            // int.TryParse writes 0 on failure, so a non-numeric pay rate becomes 0 rather than
            // keeping the old value. The same holds for the start balance below.
            int.TryParse(_payRate, out this._paydayTimerRate);

            string _startBalance = config.Get("start_balance");
            int.TryParse(_startBalance, out this._startingBalance);
             
        }

        /// <summary>
        /// This reloads the file before setting the values, so keys this class does not manage are
        /// kept. If the load fails, nothing is written and the change lives only in memory.
        /// </summary>
        public void SaveConfig()
        {
            XMLConfig config = new XMLConfig("paydaylib");

            if (!config.Load())
            {
                Log.Out("Could not Load 7DTMPaydayLib config");
                return;
            }

            config.Set("currency_name", this._currencyName);
            config.Set("enabled", this._enabled ? "true" : "false");
            config.Set("start_balance", this._startingBalance.ToString());
            config.Set("payday_timer", this._paydayTimerEnabled ? "true" : "false");
            config.Set("payday_rate", this._paydayTimerRate.ToString());

            if (!config.Save())
            {
                Log.Out("Could not Save Payday Config");
            }
        }

        /// <summary>
        /// This does not lock by itself, so callers must hold the wallets lock, as Add, Subtract
        /// and Balance do. The player name is captured when the wallet is created.
        /// </summary>
        public void ensureWalletExists(ClientInfo player)
        {
            if (playerWallets.ContainsKey(player.playerId))
            {
                return;
            }

            KeyValuePair<string, int> wallet = new KeyValuePair<string, int>(player.playerName, this._startingBalance);
            playerWallets.Add(player.playerId, wallet);
        }


        /// <summary>
        /// Each wallet is stored under "wlt_" plus the playerId, with the balance as the value and
        /// the player name as the first parameter.
        /// </summary>
        private void SavePlayerWallets()
        {
            ModDataXML _saveData = new ModDataXML("payday/wallets");
            lock (playerWallets)
            {
                foreach (string _key in playerWallets.Keys)
                {
                    KeyValuePair<string, int> _w = playerWallets[_key];
                    _saveData.SetValue("wlt_" + _key, _w.Value.ToString());
                    _saveData.SetParam1("wlt_" + _key, _w.Key);
                }
                _saveData.Save();
            }

        }

        /// <summary>
        /// This runs once from the constructor. It strips the "wlt_" prefix to recover the
        /// playerId, and an unparseable balance loads as 0. A key that is already present is logged
        /// and skipped, so the first entry wins.
        /// </summary>
        private void LoadPlayerData()
        {
            ModDataXML _saveData = new ModDataXML("payday/wallets");
            if (_saveData.Load())
            {
                List<string> keys =  _saveData.Keys;
                foreach (string fullkey in keys)
                {
                    string key = fullkey.Replace("wlt_", "");
                    if (!playerWallets.ContainsKey(key))
                    {
                        string playerName = _saveData.GetParam1(fullkey);
                        string _balance = _saveData.GetValue(fullkey);
                        int balance = 0;
                        int.TryParse(_balance, out balance);

                        KeyValuePair<string, int> wallet = new KeyValuePair<string, int>(playerName, balance);
                        playerWallets.Add(key, wallet);
                    }
                    else
                    {
                        Log.Out("PLAYER WALLET EXISTS, COULD NOT LOAD");
                    }
                }

            }
        }


        /// <summary>
        /// Pays every online player the rate once per tick, then saves once. For example, rate 2
        /// over 30 minutes online gives 60. A tick pays nothing while the mod or its timer is
        /// disabled.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (!this.Enabled || !this.TimerEnabled)
            {
                return;
            }

            List<EntityPlayer> _players = PlayerUtils.GetOnlinePlayers();

            foreach (EntityPlayer _player in _players)
            {
                // The ClientInfo is looked up by entity id so that Add can key the wallet by
                // playerId.
                ClientInfo info = PlayerUtils.GetClientInfo(_player.entityId.ToString());
                // doSave is false here so that a tick writes the wallet file once, after every
                // player has been paid.
                this.Add(info, _paydayTimerRate, false);
            }

            this.SavePlayerWallets();
        }


        /// <summary>
        /// The mod's API object is looked up by mod name on every access rather than cached, so
        /// static handlers and commands reach the same instance the mod loader holds.
        /// </summary>
        public static API Instance
        {
            get
            {
                Mod mod = ModManager.GetMod("7DTMPaydayLib");
                return mod.ApiInstance as API;
            }
        }

    }
}
