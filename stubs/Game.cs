// Stand-in for the game's dedicated server classes that the mod calls: mods, players, entities,
// items, blocks, the console and the log. It is not the game; it keeps just enough state for the
// mod's jobs to run, and DedicatedServer.cs drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ModApiAbstract
{
}

public class ModInfo
{
    public string Name;
}

public class Mod
{
    public ModInfo ModInfo = new ModInfo();
    public string Path;
    public ModApiAbstract ApiInstance;
}

public static class ModManager
{
    internal static List<Mod> Loaded = new List<Mod>();

    public static Mod[] GetLoadedMods()
    {
        return Loaded.ToArray();
    }

    public static Mod GetMod(string name)
    {
        return Loaded.FirstOrDefault(m => m.ModInfo.Name == name);
    }
}

public class ClientInfo
{
    public string playerId;
    public string playerName;
    public int entityId;
}

public class Entity
{
    public int entityId;
    public Vector3 position;

    public Vector3 GetPosition()
    {
        return position;
    }
}

public class EntityPlayer : Entity
{
    public string name;
    public List<ItemStack> inventory = new List<ItemStack>();
}

public class EntityItem : Entity
{
    public ItemStack itemStack;
}

public class EntityCreationData
{
    public int entityClass;
    public int id;
    public ItemStack itemStack;
    public Vector3 pos;
    public Vector3 rot;
    public float lifetime;
    public int belongsPlayerId;
}

public static class EntityFactory
{
    public static int nextEntityID = 171;

    /// <summary>
    /// The mod creates only dropped item stacks, so every entity made here is an EntityItem.
    /// </summary>
    public static Entity CreateEntity(EntityCreationData data)
    {
        return new EntityItem { entityId = data.id, itemStack = data.itemStack, position = data.pos };
    }
}

public class GameManager
{
    public static GameManager Instance = new GameManager();

    public World World = new World();

    /// <summary>
    /// Moves a spawned item stack out of the world into the player's inventory.
    /// </summary>
    public void CollectEntityServer(int itemEntityId, int playerEntityId)
    {
        EntityItem item = (EntityItem)World.Entities[itemEntityId];
        EntityPlayer player = World.Players.dict[playerEntityId];
        World.Entities.Remove(itemEntityId);
        player.inventory.Add(item.itemStack);
        Log.Out("Player " + player.name + " received " + item.itemStack.count + " x " + item.itemStack.itemValue.name);
    }
}

public class World
{
    /// <summary>
    /// The online players, keyed by entity id.
    /// </summary>
    public PlayerList Players = new PlayerList();
    internal Dictionary<int, Entity> Entities = new Dictionary<int, Entity>();

    public void SpawnEntityInWorld(Entity entity)
    {
        Entities[entity.entityId] = entity;
    }
}

public class PlayerList
{
    public Dictionary<int, EntityPlayer> dict = new Dictionary<int, EntityPlayer>();
}

public class ItemValue
{
    public string name;
}

public class ItemStack
{
    public ItemValue itemValue;
    public int count;

    public ItemStack(ItemValue itemValue, int count)
    {
        this.itemValue = itemValue;
        this.count = count;
    }

    public ItemStack Clone()
    {
        return new ItemStack(itemValue, count);
    }
}

public class Block
{
    public static Block[] list = new string[] { "woodBlock", "stoneBlock", "glassBlock", "ironDoor" }.Select(n => new Block { name = n }).ToArray();

    private string name;

    public string GetBlockName()
    {
        return name;
    }
}

public class SdtdConsole
{
    public static SdtdConsole Instance = new SdtdConsole();

    public void Output(string line)
    {
        Console.WriteLine(line);
    }
}

public class CommandSenderInfo
{
}

public abstract class ConsoleCmdAbstract
{
    public abstract string GetDescription();
    public abstract string GetHelp();
    public abstract string[] GetCommands();
    public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);
}

public static class Log
{
    public static void Out(string line)
    {
        Console.WriteLine("INF " + line);
    }

    public static void Error(string line)
    {
        Console.WriteLine("ERR " + line);
    }
}

namespace UnityEngine
{
    public struct Vector3
    {
        public static Vector3 zero = new Vector3();
    }
}
