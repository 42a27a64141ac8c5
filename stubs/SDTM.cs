// Stand-in for the SDTM server-tools library that the mod runs on: chat commands, events,
// permissions, players, chat colours, items, folders and XML data files. Written from the mod's
// calls alone; it is not that library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SDTM
{
    public delegate void OnBeforeGameStartDoneDelegate();
    public delegate void OnPlayerSpawningDelegate(EntityPlayer player);
    public delegate void OnPlayerDisconnectedDelegate(EntityPlayer player);
    public delegate bool OnProductPurchasedDelegate(ClientInfo _cInfo, string productName, int qty, int cost);
    public delegate void ChatCommandDelegate(List<string> _params, ClientInfo _cInfo);

    public class API
    {
        public static API Instance = new API();
        public static ServerEvents Events = new ServerEvents();
        public static Permissions Permissions = new Permissions();

        private Dictionary<string, (ChatCommandDelegate handler, string node)> chatCommands = new Dictionary<string, (ChatCommandDelegate, string)>();

        public void RegisterChatCommand(string name, string description, string help, ChatCommandDelegate handler, string permissionNode)
        {
            chatCommands[name] = (handler, permissionNode);
        }

        /// <summary>
        /// A line that begins with "!" runs the chat command of that name, with the rest of the
        /// line split on spaces, when the player is allowed its node.
        /// </summary>
        internal void Chat(ClientInfo player, string line)
        {
            Console.WriteLine("Chat from " + player.playerName + ": " + line);
            if (!line.StartsWith("!"))
            {
                return;
            }

            List<string> words = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0 || !chatCommands.TryGetValue(words[0], out var command))
            {
                PlayerUtils.SendChatMessageAs(player, COLORS.ColorError("Unknown command"), "Server");
            }
            else if (!Permissions.isAllowed(player, command.node))
            {
                PlayerUtils.SendChatMessageAs(player, COLORS.ColorError("You are not allowed to use !" + words[0]), "Server");
            }
            else
            {
                command.handler(words.Skip(1).ToList(), player);
            }
        }
    }

    public class ServerEvents
    {
        public OnBeforeGameStartDoneDelegate OnBeforeGameStartDone;
        public OnPlayerSpawningDelegate OnPlayerSpawning;
        public OnPlayerDisconnectedDelegate OnPlayerDisconnected;
    }

    /// <summary>
    /// Grants are lines of "who node" in permissions.txt in the config folder, read at each check:
    /// who is a player name, a player id or * for everyone; a node ending in * covers every node
    /// that begins with what comes before it.
    /// </summary>
    public class Permissions
    {
        private HashSet<string> nodes = new HashSet<string>();

        public void RegisterPermission(string node)
        {
            nodes.Add(node);
        }

        public bool isAllowed(ClientInfo player, string node)
        {
            // The console has no ClientInfo and is allowed everything.
            if (player == null)
            {
                return true;
            }

            string file = Path.Combine(FileUtils.ConfigDir, "permissions.txt");
            if (!File.Exists(file))
            {
                return false;
            }

            foreach (string line in File.ReadAllLines(file))
            {
                string[] grant = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (grant.Length == 2 && (grant[0] == "*" || grant[0] == player.playerName || grant[0] == player.playerId)
                    && (grant[1] == node || grant[1].EndsWith("*") && node.StartsWith(grant[1].Substring(0, grant[1].Length - 1))))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class PlayerUtils
    {
        public static void SendChatMessageAs(ClientInfo player, string message, string senderName)
        {
            Console.WriteLine("Chat to " + player.playerName + " from " + senderName + ": " + message);
        }

        /// <summary>
        /// Finds an online player by name, entity id or player id.
        /// </summary>
        public static ClientInfo GetClientInfo(string s)
        {
            lock (DedicatedServer.Sync)
            {
                return DedicatedServer.Clients.FirstOrDefault(c => c.playerName == s || c.entityId.ToString() == s || c.playerId == s);
            }
        }

        public static List<EntityPlayer> GetOnlinePlayers()
        {
            lock (DedicatedServer.Sync)
            {
                return GameManager.Instance.World.Players.dict.Values.ToList();
            }
        }
    }

    public static class COLORS
    {
        public const string DEFAULT = "[FFFFFF]";
        public const string MODNAME = "[00B0FF]";
        public const string ERROR = "[FF3030]";

        public static string ColorModName(string s)
        {
            return MODNAME + s + DEFAULT;
        }

        public static string ColorError(string s)
        {
            return ERROR + s + DEFAULT;
        }
    }

    public class ItemUtils
    {
        public static ItemUtils Instance = new ItemUtils();

        public List<string> ItemNames = new List<string> { "water", "bandage", "arrow", "hammer", "cannedFood" };

        /// <summary>
        /// Gives the value of a known item or block, else null.
        /// </summary>
        public ItemValue GetItemValue(string name)
        {
            if (ItemNames.Contains(name) || Block.list.Any(b => b.GetBlockName() == name))
            {
                return new ItemValue { name = name };
            }

            return null;
        }
    }

    public static class FileUtils
    {
        internal static string ConfigDir = DedicatedServer.Setting("SERVER_CONFIG_DIR", "data/config");
        internal static string WorldDir = DedicatedServer.Setting("SERVER_WORLD_DIR", "data/world");

        public static string GetCurrentWorldModSaveDir()
        {
            return WorldDir;
        }

        public static bool ensureDirectoryExists(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Entries of key, value, param1 and param2, kept in name + ".xml" under the config folder. A
    /// missing file loads as empty; a missing key reads as "".
    /// </summary>
    public class ModDataXML
    {
        private string file;
        private Dictionary<string, string[]> entries = new Dictionary<string, string[]>();

        public ModDataXML(string name)
        {
            file = Path.Combine(FileUtils.ConfigDir, name + ".xml");
        }

        public List<string> Keys
        {
            get { return entries.Keys.ToList(); }
        }

        public bool hasKey(string key)
        {
            return entries.ContainsKey(key);
        }

        public string GetValue(string key) { return Field(key, 0); }
        public string GetParam1(string key) { return Field(key, 1); }
        public string GetParam2(string key) { return Field(key, 2); }
        public void SetValue(string key, string value) { Field(key, 0, value); }
        public void SetParam1(string key, string value) { Field(key, 1, value); }
        public void SetParam2(string key, string value) { Field(key, 2, value); }

        public void Remove(string key)
        {
            entries.Remove(key);
        }

        private string Field(string key, int index)
        {
            return entries.TryGetValue(key, out string[] entry) ? entry[index] : "";
        }

        private void Field(string key, int index, string value)
        {
            if (!entries.ContainsKey(key))
            {
                entries[key] = new string[] { "", "", "" };
            }
            entries[key][index] = value ?? "";
        }

        public bool Load()
        {
            entries.Clear();
            if (!File.Exists(file))
            {
                return true;
            }

            try
            {
                foreach (XElement entry in XDocument.Load(file).Root.Elements("entry"))
                {
                    entries[(string)entry.Attribute("key")] = new string[] { (string)entry.Attribute("value") ?? "", (string)entry.Attribute("param1") ?? "", (string)entry.Attribute("param2") ?? "" };
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Could not load " + file + ": " + e.Message);
                return false;
            }
        }

        public bool Save()
        {
            try
            {
                FileUtils.ensureDirectoryExists(Path.GetDirectoryName(file));
                new XElement("data", entries.Select(e => new XElement("entry", new XAttribute("key", e.Key), new XAttribute("value", e.Value[0]), new XAttribute("param1", e.Value[1]), new XAttribute("param2", e.Value[2])))).Save(file);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Could not save " + file + ": " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// A config file of key and value entries, in the same form as ModDataXML.
    /// </summary>
    public class XMLConfig : ModDataXML
    {
        public XMLConfig(string name) : base(name)
        {
        }

        public string Get(string key)
        {
            return GetValue(key);
        }

        public void Set(string key, string value)
        {
            SetValue(key, value);
        }
    }
}
