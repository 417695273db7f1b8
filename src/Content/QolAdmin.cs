/*
 * Gives admins console tools that run only when the Building setting is on and the local player is
 * an admin. A clipboard copies nearby building pieces relative to the player and pastes them
 * turned to the player's current facing. The last paste can be undone, and the clipboard can be
 * saved and loaded as text files under the BepInEx config folder. The same gate covers terrain
 * edits, which find the heightmaps around the aimed point and either run a terrain operation on
 * each or clear its stored changes. Harmony prefixes on WorldTools save and copy the world into a
 * timestamped folder and strip the word that would skip that copy, while QolAdmin holds the shared
 * settings and helpers and its Ready call registers the commands.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // A few admin tools that stay off until somebody turns them on.
    // Building: a clipboard for adminbuild copy that can be saved to files.
    // Saving: worldtools makes a timestamped copy of the world first.
    internal static class QolAdmin
    {
        /// <summary>
        /// Toggle read by both the adminbuild and terrain commands through Allowed; while it is
        /// null or false both commands refuse to run.
        /// </summary>
        internal static Synced<bool> Building;
        internal static Synced<bool> StarRangesOn;
        internal static Synced<string> StarRanges;
        internal static Synced<bool> SpawnTablesOn;
        internal static Synced<bool> DropTablesOn;
        internal static Synced<string> SpawnText;
        internal static Synced<string> DropText;
        /// <summary>
        /// Set by the first Ready call, so later calls return at once and the console commands are
        /// not added a second time.
        /// </summary>
        private static bool _ready;

        internal static void Ready()
        {
            if (_ready) return;
            _ready = true;
            QolAdminWords.Register();
            Register();
            // A failure to list the test suite is only logged, so the registrations above still
            // stand.
            try { TestPilot.Suites["qoladmin"] = PilotQolAdmin.Suite; }
            catch (Exception ex) { Plugin.Log.LogWarning("The qoladmin test suite could not be listed: " + ex.Message); }
        }

        /// <summary>
        /// A null setting counts as off rather than throwing.
        /// </summary>
        internal static bool On(Synced<bool> setting) { return setting != null && setting.Value; }

        /// <summary>
        /// Without a running ZNet instance nobody counts as admin.
        /// </summary>
        internal static bool IsAdmin() { return ZNet.instance != null && AdminPanel.LocalAdmin(); }

        internal static void Say(string text)
        {
            // into the console when there is one, a top-left message otherwise
            if (Console.instance != null) Console.instance.Print(text);
            else if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text);
        }

        /// <summary>
        /// Checks the setting before admin rights, so a non-admin sees the off message while the
        /// tool is disabled; settingName only fills that message. Returns true only when both
        /// checks pass.
        /// </summary>
        internal static bool Allowed(Synced<bool> setting, string settingName)
        {
            if (!On(setting)) { Say(Loc.T("qoladmin_off", settingName)); return false; }
            if (!IsAdmin()) { Say(Loc.T("qoladmin_admin_only")); return false; }
            return true;
        }

        /// <summary>
        /// Resolves a name inside the BepInEx config folder; the adminbuild selection files live in
        /// such a folder.
        /// </summary>
        internal static string ConfigFile(string name) { return Path.Combine(BepInEx.Paths.ConfigPath, name); }

        /// <summary>
        /// Joins args from index from onward with single spaces, e.g. ["save","my","base"] with
        /// from 1 gives "my base"; a null array or one too short gives an empty string.
        /// </summary>
        internal static string Words(string[] args, int from)
        {
            return args == null || args.Length <= from ? "" : string.Join(" ", args, from, args.Length - from);
        }

        /// <summary>
        /// All the commands are added inside one try, so if one fails the later ones are skipped
        /// and only a warning is logged. The two QolTableCommand instances differ only by the flag
        /// passed in.
        /// </summary>
        internal static void Register()
        {
            try
            {
                CommandManager.Instance.AddConsoleCommand(new QolBuildCommand());
                CommandManager.Instance.AddConsoleCommand(new QolTerrainCommand());
                CommandManager.Instance.AddConsoleCommand(new QolWorldCommand());
                CommandManager.Instance.AddConsoleCommand(new QolTableCommand(true));
                CommandManager.Instance.AddConsoleCommand(new QolTableCommand(false));
                CommandManager.Instance.AddConsoleCommand(new QolAltarsCommand());
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Could not add the admin console commands of the QoL add-on: " + ex.Message); }
        }
    }

    /// <summary>
    /// Holds Harmony prefixes on WorldTools; Copies and LastCopy record the outcome of each
    /// timestamped copy.
    /// </summary>
    [HarmonyPatch]
    internal static class QolAdminBackup
    {
        /// <summary>
        /// Number of copies made since load, raised only when StampedCopy copied at least one file.
        /// </summary>
        internal static int Copies;
        /// <summary>
        /// Base path of the newest copy, empty until one succeeds.
        /// </summary>
        internal static string LastCopy = "";

        // The copies live in a folder beside the saves.
        internal static string Folder(World world)
        {
            // When the database path has no directory part, GetDirectoryName gives null and the
            // folder is placed under "." instead.
            return Path.Combine(Path.GetDirectoryName(world.GetDBPath()) ?? ".", "qol-backups");
        }

        // Copy the world's save files under names stamped with the time.
        internal static string StampedCopy(World world)
        {
            // Stamps have one-second resolution; two copies in the same second share names and the
            // later overwrites the earlier because File.Copy is called with overwrite set to true.
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            string folder = Folder(world);
            Directory.CreateDirectory(folder);
            // Counts copied files so the caller can tell an empty result apart from a real copy.
            int copied = 0;
            foreach (string path in world.GetSavePaths())
            {
                // A save path that is a file is copied as the world name, a dash and the stamp,
                // keeping its own extension, so save files of different extensions get different
                // names.
                if (File.Exists(path)) { File.Copy(path, Path.Combine(folder, world.m_worldName + "-" + stamp + Path.GetExtension(path)), true); copied++; }
                else if (Directory.Exists(path))
                {
                    // A save path that is a directory has its top-level files copied into a folder
                    // named after the world and the stamp; subfolders are not copied.
                    string at = Path.Combine(folder, world.m_worldName + "-" + stamp);
                    Directory.CreateDirectory(at);
                    foreach (string from in Directory.GetFiles(path)) { File.Copy(from, Path.Combine(at, Path.GetFileName(from)), true); copied++; }
                }
            }
            // Returns the shared base name without extension, or an empty string when no save path
            // existed, which BeforeBackup treats as no copy.
            return copied <= 0 ? "" : Path.Combine(folder, world.m_worldName + "-" + stamp);
        }

        /// <summary>
        /// Runs before WorldTools.Backup and acts only on the server; as a void prefix it never
        /// stops the original method from running afterwards.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WorldTools), "Backup")]
        private static void BeforeBackup()
        {
            ZNet net = ZNet.instance;
            World world = ZNet.World;
            if (net == null || world == null || !net.IsServer()) return;
            // Any failure is logged as a warning and swallowed, so the world tool still runs even
            // without a copy.
            try
            {
                // A save is requested only when none is in progress; the copy then reads whatever
                // save files are on disk.
                if (!net.IsSaving()) net.Save(true, false, false);
                string copy = StampedCopy(world);
                // An empty path means no save file existed, so the counter and LastCopy stay as
                // they were.
                if (copy.Length > 0)
                {
                    LastCopy = copy;
                    Copies++;
                    Plugin.Log.LogInfo("World tools copied the world to " + copy + " before changing it.");
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Could not make the timestamped world copy: " + ex.Message); }
        }

        // Drops "nobackup" so the copy is always made.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WorldTools), "Run")]
        private static void NoSkipping(ref string[] words)
        {
            // Array.IndexOf looks for the exact lower-case word; when it is present, FindAll drops
            // every element equal to it ignoring case, so ["x","nobackup"] becomes ["x"]. Because
            // words is passed by ref, WorldTools.Run receives the shortened array.
            if (words == null || Array.IndexOf(words, "nobackup") < 0) return;
            words = Array.FindAll(words, delegate(string w) { return !string.Equals(w, "nobackup", StringComparison.OrdinalIgnoreCase); });
        }
    }

    // Console command for the admin building clipboard.
    internal sealed class QolBuildCommand : ConsoleCommand
    {
        /// <summary>
        /// Typed as adminbuild followed by a subcommand word that QolAdminBuild.Run dispatches on.
        /// </summary>
        public override string Name { get { return "adminbuild"; } }
        public override string Help { get { return Loc.T("qoladmin_build_usage"); } }
        /// <summary>
        /// Not marked as a cheat, so access rests on the Building setting and the admin check in
        /// Run rather than on cheat mode.
        /// </summary>
        public override bool IsCheat { get { return false; } }
        public override void Run(string[] args) { QolAdminBuild.Run(args); }
        /// <summary>
        /// Subcommand words offered for the first argument; they match the cases in
        /// QolAdminBuild.Run.
        /// </summary>
        public override System.Collections.Generic.List<string> CommandOptionList() { return new System.Collections.Generic.List<string> { "copy", "paste", "undo", "clear", "save", "load", "list", "grid" }; }
    }

    /// <summary>
    /// Console command terrain, forwarding to QolAdminBuild.Terrain, which applies the same
    /// Building and admin gate; like adminbuild it is not marked as a cheat.
    /// </summary>
    internal sealed class QolTerrainCommand : ConsoleCommand
    {
        public override string Name { get { return "terrain"; } }
        public override string Help { get { return Loc.T("qoladmin_terrain_usage"); } }
        public override bool IsCheat { get { return false; } }
        public override void Run(string[] args) { QolAdminBuild.Terrain(args); }
        /// <summary>
        /// Verb words offered for the first argument, matching the cases in QolAdminBuild.Do.
        /// </summary>
        public override System.Collections.Generic.List<string> CommandOptionList() { return new System.Collections.Generic.List<string> { "level", "raise", "lower", "smooth", "paint", "reset" }; }
    }

    /// <summary>
    /// Console command altars: its help is read once the console exists, after the texts are in;
    /// ReplayAltars.Command reads the words with the command's name in front, as the console has them.
    /// </summary>
    internal sealed class QolAltarsCommand : ConsoleCommand
    {
        public override string Name { get { return "altars"; } }
        public override string Help { get { return Loc.T("altars_usage"); } }
        public override void Run(string[] args)
        {
            var words = new System.Collections.Generic.List<string> { Name };
            if (args != null) words.AddRange(args);
            foreach (string line in ReplayAltars.Command(words.ToArray())) QolAdmin.Say(line);
        }
    }

    // Admin building tools: terrain edits and a copy clipboard around the player.
    internal static class QolAdminBuild
    {
        /// <summary>
        /// Layers the aim ray in Target can hit, so a paste or terrain edit lands on ground, pieces
        /// or vehicles under the crosshair.
        /// </summary>
        private static readonly int GroundMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
        /// <summary>
        /// Copy radius used when adminbuild copy gets no usable number; an explicit number is
        /// clamped to 1 through MostRadius.
        /// </summary>
        private const float DefaultRadius = 20f;
        private const float MostRadius = 100f;
        /// <summary>
        /// Cap on clipboard entries for both copy and load; entries past it are left out.
        /// </summary>
        private const int MostPieces = 3000;
        /// <summary>
        /// Upper clamp for the terrain radius argument.
        /// </summary>
        private const float MostTerrainRadius = 50f;

        /// <summary>
        /// Clipboard shared by copy, paste, save and load; each entry holds a prefab name and a
        /// transform relative to the point it was copied around.
        /// </summary>
        private static readonly System.Collections.Generic.List<Part> Clip = new System.Collections.Generic.List<Part>();
        /// <summary>
        /// Objects made by the most recent paste, the only ones undo removes; each new paste
        /// empties it first.
        /// </summary>
        private static readonly System.Collections.Generic.List<GameObject> Placed = new System.Collections.Generic.List<GameObject>();
        /// <summary>
        /// Scratch list reused by Copy, cleared before and after use so it keeps no pieces between
        /// calls.
        /// </summary>
        private static readonly System.Collections.Generic.List<Piece> Near = new System.Collections.Generic.List<Piece>();
        private static readonly char[] Gap = new[] { ' ' };
        /// <summary>
        /// Player yaw in degrees at copy time, also written as the first line of a save file; paste
        /// turns the clipboard by the difference between the current yaw and this one.
        /// </summary>
        private static float _clipYaw;

        /// <summary>
        /// Accessors for private TerrainComp fields read by Do and Wipe, bound once through
        /// Harmony's AccessTools.
        /// </summary>
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, ZNetView> TcView = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, ZNetView>("m_nview");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, int> TcWidth = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, int>("m_width");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, float[]> TcLevel = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, float[]>("m_levelDelta");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, float[]> TcSmooth = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, float[]>("m_smoothDelta");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, bool[]> TcHeight = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedHeight");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, bool[]> TcPaint = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedPaint");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, Heightmap> TcMap = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, Heightmap>("m_hmap");
        private static readonly HarmonyLib.AccessTools.FieldRef<TerrainComp, bool> TcReady = HarmonyLib.AccessTools.FieldRefAccess<TerrainComp, bool>("m_initialized");
        /// <summary>
        /// Private TerrainComp methods invoked by reflection; when either lookup comes back null,
        /// Do returns false and the terrain command prints its usage.
        /// </summary>
        private static readonly System.Reflection.MethodInfo TcOperate = HarmonyLib.AccessTools.Method(typeof(TerrainComp), "DoOperation");
        private static readonly System.Reflection.MethodInfo TcSave = HarmonyLib.AccessTools.Method(typeof(TerrainComp), "Save");
        /// <summary>
        /// Scratch list for the heightmaps around a terrain edit, cleared before and after each
        /// use.
        /// </summary>
        private static readonly System.Collections.Generic.List<Heightmap> Maps = new System.Collections.Generic.List<Heightmap>();

        /// <summary>
        /// One clipboard entry: a prefab name looked up in ZNetScene when pasting, an offset from
        /// the copy centre in world axes, and the piece's world rotation and local scale.
        /// </summary>
        private struct Part
        {
            public string Prefab;
            public Vector3 Offset;
            public Quaternion Rotation;
            public Vector3 Scale;
        }

        /// <summary>
        /// Number of objects from the last paste still listed for undo, including any destroyed by
        /// other means since.
        /// </summary>
        internal static int PlacedCount { get { return Placed.Count; } }

        /// <summary>
        /// Every subcommand needs the Building setting, admin rights, a local player and a
        /// ZNetScene; the first argument is matched case-insensitively and anything else prints the
        /// usage.
        /// </summary>
        internal static void Run(string[] args)
        {
            if (!QolAdmin.Allowed(QolAdmin.Building, "Admin building tools")) return;
            if (Player.m_localPlayer == null || ZNetScene.instance == null) { QolAdmin.Say(Loc.T("qoladmin_no_player")); return; }
            switch (args != null && args.Length > 0 ? args[0].ToLowerInvariant() : "")
            {
                case "copy": Copy(Number(args, 1, DefaultRadius, 1f, MostRadius)); break;
                case "paste": Paste(); break;
                case "undo": Undo(); break;
                // Clear empties only the clipboard; objects already pasted stay listed, so undo
                // still removes them.
                case "clear": Clip.Clear(); QolAdmin.Say(Loc.T("qoladmin_cleared")); break;
                case "save": Save(Name(args)); break;
                case "load": Load(Name(args)); break;
                case "list": List(); break;
                case "grid": Grid(args); break;
                default: QolAdmin.Say(Loc.T("qoladmin_build_usage")); break;
            }
        }

        /// <summary>
        /// Reads args[index] as an invariant-culture float and clamps it, e.g. "copy 250" gives
        /// 100; a missing or unparsable value, such as a comma decimal like "7,5", returns the
        /// fallback unclamped.
        /// </summary>
        private static float Number(string[] args, int index, float fallback, float min, float max)
        {
            float value;
            return args != null && args.Length > index && float.TryParse(args[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
                ? Mathf.Clamp(value, min, max) : fallback;
        }

        /// <summary>
        /// Builds a file name from all words after the subcommand, keeping only letters, digits,
        /// '_' and '-', so "save my base.v2" gives "mybasev2"; when nothing is left the name is
        /// empty and Save and Load refuse it.
        /// </summary>
        private static string Name(string[] args)
        {
            string raw = QolAdmin.Words(args, 1).Trim();
            System.Text.StringBuilder safe = new System.Text.StringBuilder();
            // never a dot, a slash or a backslash, so nobody leaves the folder
            foreach (char ch in raw) if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-') safe.Append(ch);
            return safe.ToString();
        }

        /// <summary>
        /// Heading around the vertical axis in degrees, in the 0 to 360 range that eulerAngles
        /// returns.
        /// </summary>
        private static float Yaw(Player player) { return player.transform.eulerAngles.y; }

        // --- copy ---

        private static void Copy(float radius)
        {
            // Offsets are measured from the player's position, so a later paste puts that same
            // point at the aim target.
            Player me = Player.m_localPlayer;
            Vector3 center = me.transform.position;
            Near.Clear();
            Piece.GetAllPiecesInRadius(center, radius, Near);
            Clip.Clear();
            _clipYaw = Yaw(me);
            // Stops at MostPieces entries; the order in which GetAllPiecesInRadius returns pieces
            // decides which are kept once the cap is hit.
            for (int i = 0; i < Near.Count && Clip.Count < MostPieces; i++)
            {
                Piece piece = Near[i];
                // Pieces without a ZNetView are skipped, as are those whose prefab name has no
                // prefab in ZNetScene, since paste could not recreate them.
                if (piece == null || piece.GetComponent<ZNetView>() == null) continue;
                string prefab = Utils.GetPrefabName(piece.gameObject);
                if (ZNetScene.instance.GetPrefab(prefab) == null) continue;
                Transform t = piece.transform;
                // The rotation is stored in world space; paste turns both the offset and this
                // rotation by the same yaw difference.
                Clip.Add(new Part { Prefab = prefab, Offset = t.position - center, Rotation = t.rotation, Scale = t.localScale });
                Plugin.Log.LogInfo("adminbuild copy took " + prefab + " " + piece.GetComponent<ZNetView>().GetZDO()?.m_uid + " at " + (t.position - center));
            }
            Near.Clear();
            // By this point the previous clipboard is gone even when nothing was found; the empty
            // message shows the radius rounded to a whole number.
            QolAdmin.Say(Clip.Count == 0 ? Loc.T("qoladmin_nothing", radius.ToString("0")) : Loc.T("qoladmin_copied", Clip.Count));
        }

        /// <summary>
        /// Aim point for paste and terrain: the first hit up to 60 units along the camera's forward
        /// ray on GroundMask layers, otherwise a point 4 units ahead of the player at the player's
        /// height.
        /// </summary>
        private static Vector3 Target(Player me)
        {
            Camera cam = GameCamera.instance != null ? GameCamera.instance.GetComponentInChildren<Camera>() : Camera.main;
            if (cam != null && Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 60f, GroundMask))
                return hit.point;
            return me.transform.position + me.transform.forward * 4f;
        }

        /// <summary>
        /// Recreates every clipboard entry around the aim point, turned by the yaw gained since
        /// copying. Example: copied at yaw 90 and pasted at yaw 180 gives a 90 degree turn, so an
        /// offset of (1,0,0) is placed at target plus (0,0,-1).
        /// </summary>
        private static void Paste()
        {
            if (Clip.Count == 0) { QolAdmin.Say(Loc.T("qoladmin_clip_empty")); return; }
            Player me = Player.m_localPlayer;
            Vector3 target = Target(me);
            Quaternion turn = Quaternion.Euler(0f, Yaw(me) - _clipYaw, 0f);
            // Placed is emptied before pasting, so only the newest paste can be undone; earlier
            // pastes stay in the world.
            Placed.Clear();
            long creator = me.GetPlayerID();
            foreach (Part part in Clip)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(part.Prefab);
                // Entries whose prefab is not in ZNetScene, such as names from a loaded file, are
                // skipped and not counted.
                if (prefab == null) continue;
                GameObject made = UnityEngine.Object.Instantiate(prefab, target + turn * part.Offset, turn * part.Rotation);
                made.transform.localScale = part.Scale;
                Piece piece = made.GetComponent<Piece>();
                // Marks pieces as built by the local player, passing both the player ID and the
                // platform user ID.
                if (piece != null) piece.SetCreator(creator, Splatform.PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
                Placed.Add(made);
                Plugin.Log.LogInfo("adminbuild paste made " + part.Prefab + " " + (made.GetComponent<ZNetView>()?.GetZDO()?.m_uid.ToString() ?? "no zdo") + " at " + made.transform.position);
            }
            // The reported count is the number of objects made, which can be smaller than the
            // clipboard.
            QolAdmin.Say(Loc.T("qoladmin_pasted", Placed.Count));
        }

        // Removes what the last paste made, claiming each networked object
        // before it is destroyed.
        private static void Undo()
        {
            // Only objects still listed in Placed are affected, and the list is emptied
            // afterwards, so a second undo removes nothing.
            int removed = 0;
            foreach (GameObject made in Placed)
            {
                // Entries already destroyed compare equal to null under Unity's rules and are
                // skipped without being counted.
                if (made == null) { Plugin.Log.LogInfo("adminbuild undo found a pasted object already gone"); continue; }
                Plugin.Log.LogInfo("adminbuild undo removes " + made.name + " " + (made.GetComponent<ZNetView>()?.GetZDO()?.m_uid.ToString() ?? "no zdo"));
                ZNetView nview = made.GetComponent<ZNetView>();
                // Objects without a valid ZNetView are destroyed locally only.
                if (nview != null && nview.IsValid()) { nview.ClaimOwnership(); ZNetScene.instance.Destroy(made); }
                else UnityEngine.Object.Destroy(made);
                removed++;
            }
            Placed.Clear();
            QolAdmin.Say(Loc.T("qoladmin_undone", removed));
        }

        // --- files ---

        private static string Folder { get { return QolAdmin.ConfigFile("cysara.qol.selections"); } }

        /// <summary>
        /// Writes the clipboard to a .txt file of that name in the cysara.qol.selections
        /// folder under the config path, replacing any file of the same name.
        /// </summary>
        private static void Save(string name)
        {
            if (name.Length == 0) { QolAdmin.Say(Loc.T("qoladmin_need_name")); return; }
            if (Clip.Count == 0) { QolAdmin.Say(Loc.T("qoladmin_clip_empty")); return; }
            // Failures while creating the folder or writing are reported in the console rather
            // than thrown.
            try
            {
                Directory.CreateDirectory(Folder);
                System.Text.StringBuilder text = new System.Text.StringBuilder();
                foreach (Part part in Clip)
                {
                    // One line per entry with eleven ';'-separated fields: prefab, offset x, y, z,
                    // rotation x, y, z, w and scale x, y, z, the layout Load expects.
                    text.Append(part.Prefab).Append(';')
                        .Append(F(part.Offset.x)).Append(';').Append(F(part.Offset.y)).Append(';').Append(F(part.Offset.z)).Append(';')
                        .Append(F(part.Rotation.x)).Append(';').Append(F(part.Rotation.y)).Append(';').Append(F(part.Rotation.z)).Append(';').Append(F(part.Rotation.w)).Append(';')
                        .Append(F(part.Scale.x)).Append(';').Append(F(part.Scale.y)).Append(';').Append(F(part.Scale.z)).Append('\n');
                }
                // The copy yaw goes first on its own line; the text is UTF-8 without a byte order
                // mark.
                File.WriteAllText(Path.Combine(Folder, name + ".txt"), F(_clipYaw) + "\n" + text, new System.Text.UTF8Encoding(false));
                QolAdmin.Say(Loc.T("qoladmin_saved", name, Clip.Count));
            }
            catch (Exception ex) { QolAdmin.Say(Loc.T("qoladmin_file_failed", ex.Message)); }
        }

        /// <summary>
        /// The "R" format writes floats so that parsing them back gives the same value, and the
        /// invariant culture keeps '.' as the decimal point regardless of the system locale, which
        /// P relies on.
        /// </summary>
        private static string F(float v) { return v.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Throws on malformed text; Load's catch turns that into the file error message.
        /// </summary>
        private static float P(string s) { return float.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Replaces the clipboard with the entries of the named .txt file.
        /// </summary>
        private static void Load(string name)
        {
            string path = Path.Combine(Folder, name + ".txt");
            // An empty name is rejected here as well; the message shows the name, empty or not.
            if (name.Length == 0 || !File.Exists(path)) { QolAdmin.Say(Loc.T("qoladmin_missing", name)); return; }
            try
            {
                string[] lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                // The clipboard is cleared before parsing, so a file that fails partway leaves the
                // entries read so far, and an empty file, where lines[0] throws, leaves it empty.
                Clip.Clear();
                _clipYaw = P(lines[0]);
                for (int i = 1; i < lines.Length && Clip.Count < MostPieces; i++)
                {
                    string[] f = lines[i].Split(';');
                    // Lines with fewer than eleven fields, such as a trailing blank line, are
                    // skipped; extra fields are ignored.
                    if (f.Length < 11) continue;
                    Clip.Add(new Part { Prefab = f[0],
                        Offset = new Vector3(P(f[1]), P(f[2]), P(f[3])),
                        Rotation = new Quaternion(P(f[4]), P(f[5]), P(f[6]), P(f[7])),
                        Scale = new Vector3(P(f[8]), P(f[9]), P(f[10])) });
                }
                QolAdmin.Say(Loc.T("qoladmin_loaded", name, Clip.Count));
            }
            catch (Exception ex) { QolAdmin.Say(Loc.T("qoladmin_file_failed", ex.Message)); }
        }

        /// <summary>
        /// Lists saved names without the .txt extension; a missing folder counts as no saves.
        /// </summary>
        private static void List()
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            if (Directory.Exists(Folder))
                foreach (string file in Directory.GetFiles(Folder, "*.txt")) names.Add(Path.GetFileNameWithoutExtension(file));
            QolAdmin.Say(names.Count == 0 ? Loc.T("qoladmin_list_none") : Loc.T("qoladmin_list", string.Join(", ", names.ToArray())));
        }

        // --- grid ---

        private static void Grid(string[] args)
        {
            // The world grid must be allowed in settings before this command can change it.
            if (!WorldGrid.Allowed) { QolAdmin.Say(Loc.T("qoladmin_grid_setting")); return; }
            // The second argument decides: a number, "on", "off", or anything else including
            // nothing, which flips the grid.
            string on = args != null && args.Length > 1 ? args[1].ToLowerInvariant() : "";
            // A bare number sets the grid size in metres and turns the grid on.
            float step;
            if (float.TryParse(on, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out step) && Plugin.WorldGridSize != null)
            {
                // Clamped to 0.25 through 8, so "grid 20" sets 8 and "grid 0.1" sets 0.25. When
                // WorldGridSize is null, a number is treated like any other word and flips the
                // grid.
                Plugin.WorldGridSize.Value = Mathf.Clamp(step, 0.25f, 8f);
                if (!WorldGrid.On) WorldGrid.Toggle();
            }
            else if (on == "off") { if (WorldGrid.On) WorldGrid.Toggle(); }
            else if (on == "on") { if (!WorldGrid.On) WorldGrid.Toggle(); }
            else WorldGrid.Toggle();
            // Reports the state and size; the size shows "1" when the size setting does not exist.
            QolAdmin.Say(Loc.T("qoladmin_grid", WorldGrid.On ? Loc.T("qoladmin_on") : Loc.T("qoladmin_off_word"), Plugin.WorldGridSize != null ? Plugin.WorldGridSize.Value.ToString("0.##") : "1"));
        }

        // --- terrain ---

        internal static void Terrain(string[] args)
        {
            // Same gate as adminbuild, plus a ZoneSystem for ground heights.
            if (!QolAdmin.Allowed(QolAdmin.Building, "Admin building tools")) return;
            if (Player.m_localPlayer == null || ZoneSystem.instance == null) { QolAdmin.Say(Loc.T("qoladmin_no_player")); return; }
            string verb = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : "";
            // Radius defaults to 6 and is clamped to 0.5 through 50; amount defaults to 2 and is
            // clamped to 0.1 through 8, e.g. "terrain raise 10 3" raises by 3 within 10.
            float radius = Number(args, 1, 6f, 0.5f, MostTerrainRadius);
            float amount = Number(args, 2, 2f, 0.1f, 8f);
            Vector3 at = Target(Player.m_localPlayer);
            int zones;
            // An unknown verb or missing reflected methods print the usage; otherwise the message
            // reports how many terrain areas were edited.
            if (!Do(verb, at, radius, amount, args, out zones)) { QolAdmin.Say(Loc.T("qoladmin_terrain_usage")); return; }
            QolAdmin.Say(Loc.T("qoladmin_terrain_done", verb, radius.ToString("0.#"), zones));
        }

        /// <summary>
        /// Builds TerrainOp settings for the verb and applies them to every heightmap near the
        /// point, counting each edited one in zones. It makes no setting or admin check of its own.
        /// </summary>
        internal static bool Do(string verb, Vector3 at, float radius, float amount, string[] args, out int zones)
        {
            zones = 0;
            if (TcOperate == null || TcSave == null) return false;
            // Starts from round, unpainted, unshifted settings so only the fields set below take
            // effect.
            TerrainOp.Settings s = new TerrainOp.Settings { m_square = false, m_paintCleared = false, m_halfOffset = false };
            // The point is dropped onto the ground height at its x and z.
            at.y = ZoneSystem.instance.GetGroundHeight(at);
            bool wipe = false;
            switch (verb)
            {
                // Level flattens to the player's feet height rather than the ground at the aim
                // point, with a smoothing band 2 units wider than the level radius.
                case "level": s.m_level = true; s.m_levelRadius = radius; s.m_smooth = true; s.m_smoothRadius = radius + 2f; s.m_smoothPower = 3f; at.y = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position.y : at.y; break;
                case "raise": s.m_raise = true; s.m_raiseRadius = radius; s.m_raiseDelta = amount; s.m_raisePower = 1f; break;
                // Lower is a raise with a negative delta.
                case "lower": s.m_raise = true; s.m_raiseRadius = radius; s.m_raiseDelta = -amount; s.m_raisePower = 1f; break;
                case "smooth": s.m_smooth = true; s.m_smoothRadius = radius; s.m_smoothPower = 3f; break;
                // The paint type comes from the fourth argument through PaintOf, with the height
                // check turned off.
                case "paint": s.m_paintCleared = true; s.m_paintRadius = radius; s.m_paintType = PaintOf(args); s.m_paintHeightCheck = false; break;
                // Reset builds no TerrainOp; Wipe handles it for each heightmap.
                case "reset": wipe = true; break;
                default: return false;
            }
            Maps.Clear();
            // Searches 4 units beyond the radius so heightmaps whose edge reaches into the edit
            // are included.
            Heightmap.FindHeightmap(at, radius + 4f, Maps);
            for (int m = 0; m < Maps.Count; m++)
            {
                // Heightmaps whose compiler is missing or not initialised are skipped and not
                // counted.
                TerrainComp comp = Maps[m].GetAndCreateTerrainCompiler();
                if (comp == null || !TcReady(comp)) continue;
                ZNetView nview = TcView(comp);
                if (nview == null || !nview.IsValid()) continue;
                // Each area is claimed when not already owned, then either wiped or handed to
                // DoOperation with the point, a zero vector and the settings.
                if (!nview.IsOwner()) nview.ClaimOwnership();
                if (wipe) Wipe(comp, at, radius);
                else TcOperate.Invoke(comp, new object[] { at, Vector3.zero, s });
                zones++;
            }
            Maps.Clear();
            return true;
        }

        /// <summary>
        /// The fourth argument picks the paint: "grass" or "cultivated" cultivate, "stone" or
        /// "paved" pave, "reset" or "nothing" clear; anything else or nothing gives dirt.
        /// </summary>
        private static TerrainModifier.PaintType PaintOf(string[] args)
        {
            string value = args != null && args.Length > 3 ? args[3].ToLowerInvariant() : "dirt";
            switch (value)
            {
                case "cultivated":
                case "grass": return TerrainModifier.PaintType.Cultivate;
                case "paved":
                case "stone": return TerrainModifier.PaintType.Paved;
                case "reset":
                case "nothing": return TerrainModifier.PaintType.Reset;
                default: return TerrainModifier.PaintType.Dirt;
            }
        }

        // Reset clears the stored height and paint changes within the radius,
        // then saves them.
        private static void Wipe(TerrainComp comp, Vector3 at, float radius)
        {
            // Reads the compiler's private arrays and returns without saving when any of them is
            // missing.
            Heightmap map = TcMap(comp);
            float[] level = TcLevel(comp), smooth = TcSmooth(comp);
            bool[] height = TcHeight(comp), paint = TcPaint(comp);
            if (map == null || level == null || smooth == null || height == null || paint == null) return;
            // Vertices per side are m_width plus 1, giving a square array indexed as row times
            // width plus column.
            int width = TcWidth(comp) + 1;
            map.WorldToVertex(at, out int x, out int y);
            // Converts the world radius to vertex steps, e.g. radius 6 with an m_scale of 1 gives
            // 6 cells and a 13 by 13 loop, of which only vertices within 6 steps of the centre are
            // cleared.
            float cells = radius / map.m_scale;
            int grid = Mathf.CeilToInt(cells);
            Vector2 center = new Vector2(x, y);
            for (int iy = y - grid; iy <= y + grid; iy++)
                for (int ix = x - grid; ix <= x + grid; ix++)
                {
                    // Vertices beyond this heightmap's edge are skipped; neighbouring heightmaps
                    // clear their own part when Do calls Wipe for them.
                    if (ix < 0 || iy < 0 || ix >= width || iy >= width) continue;
                    if (Vector2.Distance(center, new Vector2(ix, iy)) > cells) continue;
                    int index = iy * width + ix;
                    // Zeroing the level and smooth deltas and clearing the modified flags drops
                    // the stored edits for that vertex.
                    level[index] = 0f; smooth[index] = 0f;
                    if (index < height.Length) height[index] = false;
                    if (index < paint.Length) paint[index] = false;
                }
            // Saves the cleared arrays through the private Save before poking the heightmap.
            TcSave.Invoke(comp, new object[] { false });
            map.Poke(1, false);
        }
    }
}
