// Stand-in for the game's Terminal: the console's command table and runner. A ConsoleCommand
// registers itself under its lower-case name when made; TryRunCommand runs the command named by
// the first word of a line; AddString prints a line (to standard output, as the stand-in has no
// screen). The game's own commands are made in InitTerminal; cheat commands need devcommands on.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Context = context;
            Args = line.Split(' ');
        }

        public int Length { get { return Args.Length; } }

        public string this[int i] { get { return Args[i]; } }

        public bool TryParameterInt(int parameterIndex, out int value, int defaultValue = 0)
        {
            value = defaultValue;
            return parameterIndex < Args.Length && int.TryParse(Args[parameterIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool TryParameterFloat(int parameterIndex, out float value, float defaultValue = 0f)
        {
            value = defaultValue;
            return parameterIndex < Args.Length && float.TryParse(Args[parameterIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public bool IsNetwork;
        public bool OnlyServer;
        public bool IsSecret;
        public bool AllowInDevBuild;
        public bool RemoteCommand;
        public bool OnlyAdmin;
        private readonly ConsoleEvent action;
        private readonly ConsoleOptionsFetcher m_tabOptionsFetcher;
        private List<string> m_tabOptions;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool isNetwork = false, bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, ConsoleOptionsFetcher optionsFetcher = null, bool alwaysRefreshTabOptions = false, bool remoteCommand = false, bool onlyAdmin = false)
        {
            Command = command.ToLower();
            Description = description;
            this.action = action;
            IsCheat = isCheat;
            IsNetwork = isNetwork;
            OnlyServer = onlyServer;
            IsSecret = isSecret;
            AllowInDevBuild = allowInDevBuild;
            RemoteCommand = remoteCommand;
            OnlyAdmin = onlyAdmin;
            m_tabOptionsFetcher = optionsFetcher;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args) { action(args); }

        // A cheat needs devcommands on, a server-only command a server, an admin command an admin.
        public bool IsValid(Terminal context, bool skipAllowedCheck = false)
        {
            if (skipAllowedCheck) return true;
            if (IsCheat && !m_cheat) return false;
            if (OnlyServer && (ZNet.instance == null || !ZNet.instance.IsServer())) return false;
            if (OnlyAdmin && (ZNet.instance == null || !ZNet.instance.LocalPlayerIsAdminOrHost())) return false;
            return true;
        }

        public bool ShowCommand(Terminal context) { return !IsSecret && IsValid(context); }

        public List<string> GetTabOptions()
        {
            if (m_tabOptions == null && m_tabOptionsFetcher != null) m_tabOptions = m_tabOptionsFetcher();
            return m_tabOptions;
        }
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static bool m_cheat;
    private static bool m_terminalInitialized;

    protected List<string> m_chatBuffer = new List<string>();
    protected const int m_maxBufferLength = 300;

    protected virtual void Awake() { InitTerminal(); }

    // Makes the game's own commands, once.
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("help", "Shows a list of console commands", args =>
        {
            List<string> names = new List<string>(commands.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
                if (commands[name].ShowCommand(args.Context)) args.Context.AddString(name + " - " + commands[name].Description);
        });
        new ConsoleCommand("devcommands", "Toggles cheats", args =>
        {
            if (!m_cheat && ZNet.instance != null && !ZNet.instance.LocalPlayerIsAdminOrHost())
            {
                args.Context.AddString("Only an admin or the host may turn on devcommands");
                return;
            }
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
        new ConsoleCommand("pos", "Prints the player's position", args =>
        {
            Player player = Player.m_localPlayer;
            if (player != null) args.Context.AddString("Player position (X,Y,Z): " + player.transform.position.ToString("F0"));
        });
        new ConsoleCommand("goto", "[x,z] or [x,y,z] - moves the player", args =>
        {
            Player player = Player.m_localPlayer;
            if (player == null || args.Length < 3) { args.Context.AddString("Syntax: goto x z, or goto x y z"); return; }
            float x, y, z;
            if (!args.TryParameterFloat(1, out x) || !args.TryParameterFloat(args.Length > 3 ? 3 : 2, out z)) { args.Context.AddString("Syntax: goto x z, or goto x y z"); return; }
            Vector3 to = new Vector3(x, 0f, z);
            if (ZoneSystem.instance != null) ZoneSystem.instance.CreateLocalZones(to);
            if (args.Length > 3 && args.TryParameterFloat(2, out y)) to.y = y;
            else to.y = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(to) : 0f;
            player.transform.position = to;
            args.Context.AddString("Moved to " + to.ToString("F0"));
        }, true);
        new ConsoleCommand("spawn", "[name] [amount] [level] [p/e] - spawns a prefab in front of the player (an item with p goes into the inventory, with e it is also equipped)", args =>
        {
            Player player = Player.m_localPlayer;
            if (args.Length < 2 || player == null || ZNetScene.instance == null) { args.Context.AddString("Syntax: spawn name [amount] [level] [p/e]"); return; }
            GameObject prefab = ZNetScene.instance.GetPrefab(args[1]);
            if (prefab == null) { args.Context.AddString("Missing object " + args[1]); return; }
            int amount, level;
            args.TryParameterInt(2, out amount, 1);
            args.TryParameterInt(3, out level, 1);
            string take = Array.Find(args.Args, a => a == "p" || a == "e");
            if (take != null && prefab.GetComponent<ItemDrop>() != null)
            {
                ItemDrop.ItemData given = player.GetInventory().AddItem(prefab.name, Mathf.Max(1, amount), Mathf.Max(1, level), 0, 0L, "");
                if (given == null) { args.Context.AddString("No room for " + prefab.name); return; }
                if (take == "e") player.EquipItem(given);
                args.Context.AddString("Picked up " + prefab.name);
                return;
            }
            for (int i = 0; i < Mathf.Max(1, amount); i++)
            {
                Vector3 at = player.transform.position + player.transform.forward * 2f + Vector3.up + UnityEngine.Random.insideUnitSphere * (amount > 1 ? 0.5f : 0f);
                GameObject made = Instantiate(prefab, at, Quaternion.identity);
                Character character = made.GetComponent<Character>();
                if (character != null && level > 1) character.SetLevel(level);
                ItemDrop item = made.GetComponent<ItemDrop>();
                if (item != null && level > 1) item.m_itemData.m_quality = level;
            }
            args.Context.AddString("Spawning object " + prefab.name);
        }, true);
        new ConsoleCommand("killall", "Kills the creatures around the player", args =>
        {
            int killed = 0;
            foreach (Character character in new List<Character>(Character.GetAllCharacters()))
            {
                if (character == null || character.IsPlayer() || character.IsDead()) continue;
                HitData hit = new HitData();
                hit.m_damage.m_damage = 1E+10f;
                character.Damage(hit);
                killed++;
            }
            args.Context.AddString("Killing all the monsters: " + killed);
        }, true);
        new ConsoleCommand("printcreatures", "Prints the creatures in the world with their levels", args =>
        {
            foreach (Character character in Character.GetAllCharacters())
                if (character != null && !character.IsPlayer())
                    args.Context.AddString(Utils.GetPrefabName(character.gameObject) + " level " + character.GetLevel() + " at " + character.transform.position.ToString("F0"));
        });
        // The world's locations whose name holds the text, and where each lies.
        new ConsoleCommand("find", "[text] - lists the locations whose name holds the text, with where they are", args =>
        {
            if (args.Length < 2 || ZoneSystem.instance == null) return;
            foreach (ZoneSystem.LocationInstance place in ZoneSystem.instance.m_locationInstances.Values)
                if (place.m_location != null && place.m_location.m_prefabName.IndexOf(args[1], StringComparison.OrdinalIgnoreCase) >= 0)
                    args.Context.AddString(place.m_location.m_prefabName + " at " + place.m_position.ToString("F0"));
        }, true);
        new ConsoleCommand("setkey", "[name] - sets a global key", args =>
        {
            if (args.Length < 2 || ZoneSystem.instance == null) return;
            ZoneSystem.instance.SetGlobalKey(args[1]);
            args.Context.AddString("Setting global key " + args[1]);
        }, true);
        // The store window of a trader within reach: without a name it lists the goods, with one it buys that good.
        new ConsoleCommand("buy", "[good] - lists or buys the goods of the trader beside the player", args =>
        {
            Player player = Player.m_localPlayer;
            Trader trader = null;
            foreach (Trader near in FindObjectsOfType<Trader>())
                if (player != null && Vector3.Distance(near.transform.position, player.transform.position) < 5f) trader = near;
            if (trader == null) { args.Context.AddString("No trader is near"); return; }
            string wanted = args.FullLine.Substring(3).Trim();
            foreach (Trader.TradeItem good in trader.GetAvailableItems())
            {
                string name = good.m_prefab != null ? good.m_prefab.m_itemData.m_shared.m_name : good.m_name;
                string shown = Localization.instance != null ? Localization.instance.Localize(name) : name;
                if (wanted.Length == 0) { args.Context.AddString(shown + " - " + good.m_price + " coins"); continue; }
                if (!string.Equals(wanted, shown, StringComparison.OrdinalIgnoreCase) && !(good.m_prefab != null && string.Equals(wanted, good.m_prefab.name, StringComparison.OrdinalIgnoreCase))) continue;
                args.Context.AddString(trader.BuyItem(player, good) ? "Bought " + shown : "Not enough coins for " + shown);
                return;
            }
            if (wanted.Length > 0) args.Context.AddString("The trader does not sell " + wanted);
        });
        new ConsoleCommand("save", "Saves the world", args =>
        {
            if (ZNet.instance == null) return;
            ZNet.instance.Save(false, true, true);
            args.Context.AddString("World saved");
        });
        new ConsoleCommand("tod", "[0-1] - sets the time of day (-1 for the real time)", args =>
        {
            float fraction;
            if (EnvMan.instance == null || !args.TryParameterFloat(1, out fraction)) return;
            EnvMan.instance.m_debugTimeOfDay = fraction >= 0f ? Mathf.Clamp01(fraction) : -1f;
            args.Context.AddString("Setting time of day: " + fraction);
        }, true);
        new ConsoleCommand("env", "[name] - forces a weather (none to let it change again)", args =>
        {
            if (EnvMan.instance == null || args.Length < 2) return;
            string name = args.FullLine.Substring(4).Trim();
            EnvMan.instance.m_debugEnv = name == "none" ? "" : name;
            args.Context.AddString("Setting debug environment: " + name);
        }, true);
    }

    public bool TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        if (string.IsNullOrEmpty(text)) return false;
        string[] words = text.Split(' ');
        ConsoleCommand command;
        if (commands.TryGetValue(words[0].ToLower(), out command))
        {
            if (command.IsValid(this, skipAllowedCheck))
            {
                command.RunAction(new ConsoleEventArgs(text, this));
                return true;
            }
            if (!silentFail) AddString("'" + text.Split(' ')[0] + "' is not valid in the current context.");
        }
        else if (!silentFail) AddString("'" + words[0] + "' is not a recognized command. Type 'help' to see a list of valid commands.");
        return false;
    }

    public virtual void AddString(string text)
    {
        m_chatBuffer.Add(text);
        while (m_chatBuffer.Count > m_maxBufferLength) m_chatBuffer.RemoveAt(0);
        System.Console.WriteLine(text);
    }
}
