// Stand-in for the game program valheim.exe. It plays the loader's part (BepInEx's chainloader
// loads the plug-ins of <root>/BepInEx/plugins) and the game's: it makes a small world (see
// WorldSetup), spawns the local player and runs frames. Each line read from standard input is
// handed to the game's console, as the F5 console does; wait, quit, pieces, place, look and use are
// the program's own commands (place and use are the player's click in place mode and hotbar key).
// The game root is the folder of valheim.exe, or the one given by --root DIR;
// --suite NAME asks the add-on to run that check suite; --language NAME plays in that language;
// --name NAME plays the character of that name. join, route and near play a game with others on
// one machine (see the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Bootstrap;
using UnityEngine;

internal static class Program
{
    private const float FrameTime = 0.02f;
    // The uid of the remote server after join.
    private static long s_serverUid = 1L;

    private static readonly Queue<string> Lines = new Queue<string>();
    private static bool s_inputEnded;
    private static bool s_quit;
    private static float s_waitLeft;
    private static bool s_piped;

    private static int Main(string[] args)
    {
        string root = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location)), language = "English", name = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--root") root = Path.GetFullPath(args[++i]);
            // The add-on's check suite to run in the world, as MP_PILOT names it.
            else if (args[i] == "--suite") Environment.SetEnvironmentVariable("MP_PILOT", args[++i]);
            else if (args[i] == "--language") language = args[++i];
            else if (args[i] == "--name") name = args[++i];
        }
        s_piped = System.Console.IsInputRedirected;

        Chainloader.Start(root, "valheim.exe");
        System.Console.WriteLine("Plug-ins loaded: " + (Chainloader.PluginInfos.Count == 0 ? "none" :
            string.Join(", ", Chainloader.PluginInfos.Values.Select(p => p.Metadata.Name + " " + p.Metadata.Version).ToArray())));

        WorldSetup.Make(root, "Midgard");
        Localization.instance.SetupLanguage(language);
        if (name != null) Game.SetProfile(name);
        new Terminal.ConsoleCommand("wait", "[seconds] - lets that much game time pass before the next line is read", a =>
        {
            float seconds;
            if (a.TryParameterFloat(1, out seconds)) s_waitLeft = Mathf.Max(0f, seconds);
        });
        new Terminal.ConsoleCommand("quit", "Ends the game", a => s_quit = true);
        // The build menu as text: what the held build tool offers now.
        new Terminal.ConsoleCommand("pieces", "- lists what the build menu of the held tool offers", a =>
        {
            Player me = Player.m_localPlayer;
            if (me != null) a.Context.AddString("Build menu: " + string.Join(", ", me.GetBuildPieces().Select(p => Utils.GetPrefabName(p.gameObject)).ToArray()));
        });
        // The player's hands as text: a click in place mode builds a piece of the menu two metres
        // ahead, where a station it needs is in build range and its cost is in the bag.
        new Terminal.ConsoleCommand("place", "[piece] - builds that piece of the held tool's build menu two metres ahead", a =>
        {
            Player me = Player.m_localPlayer;
            Piece piece = me != null && a.Length > 1 ? me.GetBuildPieces().FirstOrDefault(p => Utils.GetPrefabName(p.gameObject) == a[1]) : null;
            if (piece == null) { a.Context.AddString("The held tool does not build " + (a.Length > 1 ? a[1] : "that")); return; }
            if (piece.m_craftingStation != null && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, me.transform.position) == null)
            {
                me.Message(MessageHud.MessageType.Center, "$msg_missingstation");
                return;
            }
            if (piece.m_resources.Any(r => r.m_resItem != null && me.GetInventory().CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount))
            {
                me.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                return;
            }
            Vector3 at = me.transform.position + me.transform.forward * 2f;
            if (ZoneSystem.instance != null) at.y = ZoneSystem.instance.GetGroundHeight(at);
            // The player's own (private) PlacePiece, as a click in build mode calls it.
            typeof(Player).GetMethod("PlacePiece", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(me, new object[] { piece, at, me.transform.rotation, false });
            a.Context.AddString("Placed " + Utils.GetPrefabName(piece.gameObject) + " at " + at.ToString("F0"));
        });
        // The HUD's line for what the player looks at.
        new Terminal.ConsoleCommand("look", "- prints what the HUD shows for the thing the player looks at, and what is written on it", a =>
        {
            GameObject seen = Player.m_localPlayer != null ? Player.m_localPlayer.GetHoverObject() : null;
            Hoverable hover = seen != null ? seen.GetComponentInParent<Hoverable>() : null;
            a.Context.AddString(hover != null ? hover.GetHoverText() : "Nothing to look at");
            // What is written on it, such as a name plate, as the eye reads it.
            if (hover != null) foreach (TMPro.TMP_Text text in ((Component)hover).GetComponentsInChildren<TMPro.TMP_Text>())
                if (text.text.Length > 0) a.Context.AddString(System.Text.RegularExpressions.Regex.Replace(text.text, "<[^>]*>", ""));
        });
        // A hotbar key: uses an item of the bag on what the player looks at, else as the bag does.
        new Terminal.ConsoleCommand("use", "[item] - uses that item of the bag on what the player looks at", a =>
        {
            Player me = Player.m_localPlayer;
            ItemDrop.ItemData item = me != null && a.Length > 1 ? me.GetInventory().GetAllItems().Find(i => i.m_dropPrefab != null && i.m_dropPrefab.name == a[1]) : null;
            if (item == null) { a.Context.AddString("The bag has no " + (a.Length > 1 ? a[1] : "item of that name")); return; }
            GameObject hover = me.GetHoverObject();
            ItemStand stand = hover != null ? hover.GetComponentInParent<ItemStand>() : null;
            me.UseItem(null, item, false);
            a.Context.AddString(stand == null ? "Used " + a[1] : Utils.GetPrefabName(stand.gameObject) + " holds " + (stand.GetAttachedItem().Length > 0 ? stand.GetAttachedItem() : "nothing"));
        });
        // Multiplayer: this game becomes a player on a remote server (the game of that id), whose
        // calls fromserver delivers; route takes the line another game printed for this one.
        new Terminal.ConsoleCommand("join", "[id] - from here on this game is a player on the remote server of that game id (1 by default)", a =>
        {
            long id;
            if (a.Length > 1 && long.TryParse(a[1], out id)) s_serverUid = id;
            ZNet.SetServer(false, false, false, ZNet.instance.GetWorldName(), "", ZNet.World);
            // A new session: the earlier one's games and their characters are gone.
            ZNet.instance.GetPeers().Clear();
            foreach (Player other in Player.GetAllPlayers().ToArray()) if (other != Player.m_localPlayer) ZNetScene.instance.Destroy(other.gameObject);
            ZNet.instance.AddPeer(new ZNetPeer { m_uid = s_serverUid, m_playerName = "Server", m_characterID = new ZDOID(s_serverUid, 1u), m_server = true });
        });
        new Terminal.ConsoleCommand("fromserver", "[rpc] [package in base64] - the remote server calls rpc with that package", a =>
        {
            if (a.Length >= 3) Deliver(a, s_serverUid, a[1], a.Args.Skip(2));
        });
        new Terminal.ConsoleCommand("route", "[to] [from] [rpc] [packages] - the line another game printed: that game calls rpc here", a =>
        {
            long to, from;
            if (a.Length < 4 || !long.TryParse(a[1], out to) || !long.TryParse(a[2], out from)) return;
            if (to != ZNet.instance.GetUID()) a.Context.AddString("That call is for game " + to);
            else Deliver(a, from, a[3], a.Args.Skip(4));
        });
        // Another game's player comes into view two metres ahead, as the network brings its character.
        new Terminal.ConsoleCommand("near", "[name] [player id] [game id] - that player of another game comes into view", a =>
        {
            Player me = Player.m_localPlayer;
            long id, game;
            if (me == null || a.Length < 4 || !long.TryParse(a[2], out id) || !long.TryParse(a[3], out game)) return;
            ZDO zdo = ZDOMan.instance.AddPeerZDO(new ZDOID(game, 1u), "Player".GetStableHashCode(), me.transform.position + me.transform.forward * 2f);
            GameObject made = (GameObject)typeof(ZNetScene).GetMethod("CreateObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ZNetScene.instance, new object[] { zdo });
            made.GetComponent<Player>().SetPlayerID(id, a[1]);
            // Its game is in the session.
            if (ZNet.instance.GetPeer(game) == null) ZNet.instance.AddPeer(new ZNetPeer { m_uid = game, m_playerName = a[1], m_characterID = zdo.m_uid });
            a.Context.AddString(a[1] + " comes into view");
        });

        // The world settles for a moment (zones are made, mods see the prefabs) before the player comes.
        for (int i = 0; i < 10; i++) EngineLoop.Frame(FrameTime);
        Player player = WorldSetup.SpawnPlayer();
        System.Console.WriteLine("World " + ZNet.instance.GetWorldName() + " is ready, " + player.GetPlayerName() + " stands at " +
            player.transform.position.ToString("F0") + "; dev commands " + (Terminal.m_cheat ? "on" : "off") + ". Type help for the commands.");
        System.Console.WriteLine("This is game " + ZNet.instance.GetUID() + " (another game: join " + ZNet.instance.GetUID() + ", near " +
            player.GetPlayerName() + " " + player.GetPlayerID() + " " + ZNet.instance.GetUID() + ")");

        Thread reader = new Thread(ReadInput) { IsBackground = true };
        reader.Start();
        while (!s_quit)
        {
            if (s_waitLeft > 0f)
            {
                s_waitLeft -= FrameTime;
                Frame();
                continue;
            }
            string line = null;
            lock (Lines)
            {
                // Piped input is taken as it comes: the world only moves for commands and waits.
                if (s_piped && Lines.Count == 0 && !s_inputEnded) Monitor.Wait(Lines);
                if (Lines.Count > 0) line = Lines.Dequeue();
                else if (s_inputEnded) break;
            }
            if (line != null)
            {
                if (line.Trim().Length > 0) global::Console.instance.TryRunCommand(line.Trim());
                EngineLoop.Frame(FrameTime);
                continue;
            }
            if (!s_piped) Frame();
        }
        Quit();
        return 0;
    }

    // One frame; at about 50 frames a second of wall time when a person types, as fast as
    // possible when the input is piped.
    private static void Frame()
    {
        EngineLoop.Frame(FrameTime);
        if (!s_piped) Thread.Sleep((int)(FrameTime * 1000f));
    }

    // Another game's call reaches this game's handlers, each package in base64 or in the file @PATH
    // that game wrote it to; a package that can't be read (a line cut short) is said so.
    private static void Deliver(Terminal.ConsoleEventArgs a, long from, string rpc, IEnumerable<string> packages)
    {
        try { ZRoutedRpc.instance.HandleRoutedRPC(from, rpc, packages.Select(p => (object)new ZPackage(p.StartsWith("@") ? File.ReadAllText(p.Substring(1)) : p)).ToArray()); }
        catch (Exception e) when (e is FormatException || e is IOException) { a.Context.AddString("The package of that " + rpc + " call can't be read: " + e.Message); }
    }

    private static void ReadInput()
    {
        string line;
        while ((line = System.Console.ReadLine()) != null)
            lock (Lines) { Lines.Enqueue(line); Monitor.Pulse(Lines); }
        lock (Lines) { s_inputEnded = true; Monitor.Pulse(Lines); }
    }

    // As a game quits: every behaviour hears OnApplicationQuit (the game saves), then everything
    // is destroyed (OnDisable, OnDestroy).
    private static void Quit()
    {
        HashSet<GameObject> objects = new HashSet<GameObject>();
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true)) objects.Add(behaviour.gameObject);
        foreach (GameObject go in objects)
            if (go != null) go.SendMessage("OnApplicationQuit", null, SendMessageOptions.DontRequireReceiver);
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
            if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
        System.Console.WriteLine("Bye");
        System.Console.Out.Flush();
    }
}
