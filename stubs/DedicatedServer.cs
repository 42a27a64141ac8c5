// Stand-in for the game's dedicated server program. It loads the mods in its mods folder as the
// game does, raises game start, serves the web pages, then reads standard input line by line:
//   join <name> <playerId>   a player joins
//   leave <name>             a player leaves
//   say <name> <text>        a player says a chat line
//   any other line           a console command with its parameters
// Settings come from environment variables: SERVER_MODS_DIR, SERVER_CONFIG_DIR, SERVER_WORLD_DIR
// and SERVER_WEB_PORT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SDTM;

public static class DedicatedServer
{
    /// <summary>
    /// Held while a console line or a web request runs, so that the two don't interleave.
    /// </summary>
    internal static readonly object Sync = new object();
    internal static List<ClientInfo> Clients = new List<ClientInfo>();
    private static List<ConsoleCmdAbstract> commands = new List<ConsoleCmdAbstract>();

    internal static string Setting(string name, string fallback)
    {
        return Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    public static void Main()
    {
        LoadMods(Setting("SERVER_MODS_DIR", "bin/Mods"));
        Raise(SDTM.API.Events.OnBeforeGameStartDone);
        int port = int.Parse(Setting("SERVER_WEB_PORT", "8090"));
        SDTM.Servers.HTTP.WWW.Start(port);
        Log.Out("Server started; web settings on http://127.0.0.1:" + port + "/");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            lock (Sync)
            {
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
        }
    }

    private static void LoadMods(string modsDir)
    {
        foreach (string dir in Directory.GetDirectories(modsDir).OrderBy(d => d))
        {
            try
            {
                Mod mod = new Mod { Path = Path.GetFullPath(dir) };
                mod.ModInfo.Name = XDocument.Load(Path.Combine(dir, "ModInfo.xml")).Root.Element("ModInfo").Element("Name").Attribute("value").Value;
                ModManager.Loaded.Add(mod);
                foreach (string dll in Directory.GetFiles(mod.Path, "*.dll"))
                {
                    foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => !t.IsAbstract))
                    {
                        if (typeof(ModApiAbstract).IsAssignableFrom(type))
                        {
                            mod.ApiInstance = (ModApiAbstract)Activator.CreateInstance(type);
                        }
                        else if (typeof(ConsoleCmdAbstract).IsAssignableFrom(type))
                        {
                            commands.Add((ConsoleCmdAbstract)Activator.CreateInstance(type));
                        }
                    }
                }
                Log.Out("Loaded mod " + mod.ModInfo.Name);
            }
            catch (Exception e)
            {
                Log.Error("Could not load mod " + dir + ": " + e);
            }
        }
    }

    /// <summary>
    /// Calls each handler in turn; one that throws is logged and the others still run.
    /// </summary>
    private static void Raise(Delegate handlers, params object[] args)
    {
        foreach (Delegate handler in handlers?.GetInvocationList() ?? new Delegate[0])
        {
            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                Log.Error(e.InnerException.ToString());
            }
        }
    }

    private static void Run(string[] words)
    {
        try
        {
            ClientInfo player = words.Length > 1 ? PlayerUtils.GetClientInfo(words[1]) : null;
            if (words.Length == 3 && words[0] == "join" && player == null)
            {
                player = new ClientInfo { playerName = words[1], playerId = words[2], entityId = EntityFactory.nextEntityID++ };
                EntityPlayer entity = new EntityPlayer { entityId = player.entityId, name = player.playerName };
                Clients.Add(player);
                GameManager.Instance.World.Players.dict.Add(entity.entityId, entity);
                Log.Out("Player " + player.playerName + " joined");
                Raise(SDTM.API.Events.OnPlayerSpawning, entity);
            }
            else if (words.Length == 2 && words[0] == "leave" && player != null)
            {
                EntityPlayer entity = GameManager.Instance.World.Players.dict[player.entityId];
                Clients.Remove(player);
                GameManager.Instance.World.Players.dict.Remove(player.entityId);
                Log.Out("Player " + player.playerName + " left");
                Raise(SDTM.API.Events.OnPlayerDisconnected, entity);
            }
            else if (words.Length > 2 && words[0] == "say" && player != null)
            {
                SDTM.API.Instance.Chat(player, string.Join(" ", words.Skip(2)));
            }
            else if (words.Length > 0)
            {
                ConsoleCmdAbstract command = commands.FirstOrDefault(c => c.GetCommands().Contains(words[0]));
                if (command == null)
                {
                    SdtdConsole.Instance.Output("Unknown command: " + string.Join(" ", words));
                }
                else
                {
                    command.Execute(words.Skip(1).ToList(), new CommandSenderInfo());
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e.ToString());
        }
    }
}
