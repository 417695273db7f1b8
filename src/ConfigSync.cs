/*
 * Keeps every server setting (Synced) and player option (PlayerOption) by its "Section/Key" and
 * carries their values from the server to the players over the game's routed RPCs. A player who
 * joins a remote server asks for the settings once; the server answers with all of them, and sends
 * each change it makes in play to everyone. A package is a flag saying whether it holds every
 * setting, a count, then that many key and value texts. Leaving the server drops what it sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace CysaRa
{
    internal static class ConfigSync
    {
        /// A player option as ConfigSync sees it, whatever its value type.
        internal interface IPlayerOption
        {
            string Key { get; }
            string SerializeLocal();
            string SerializeShared();
            bool Held { get; }
            object InForce { get; }
            void SetHeld(bool on);
            string SerializeEffective();
            string SerializeVanilla();
            void ApplyServerValue(string raw);
            void SetPersonal(bool on);
            void ClearServerValue();
        }

        /// A server setting as ConfigSync sees it, whatever its value type.
        internal interface ISynced
        {
            string Key { get; }
            ConfigEntryBase Entry { get; }
            string SerializeLocal();
            string SerializeEffective();
            void SetToVanilla();
            void ApplyServerValue(string raw);
            void ClearServerValue();
        }

        /// The server sends settings under this name; a player asks for them under the next.
        private const string SendRpc = "CysaRaQoL_Settings";
        private const string AskRpc = "CysaRaQoL_SettingsAsk";

        private static readonly Dictionary<string, ISynced> Settings = new Dictionary<string, ISynced>(StringComparer.Ordinal);
        private static readonly Dictionary<string, IPlayerOption> Options = new Dictionary<string, IPlayerOption>(StringComparer.Ordinal);

        /// The RPC hub the handlers were registered on; a new world brings a new one.
        private static ZRoutedRpc _registeredOn;
        private static bool _asked;
        private static bool _wasRemote;

        /// Raised when the server's values came, or went with the session: a server setting's own
        /// entry does not change then, so its SettingChanged stays silent.
        internal static event Action ServerValuesChanged;

        private static string KeyOf(ConfigEntryBase entry)
        {
            return entry.Definition.Section + "/" + entry.Definition.Key;
        }

        internal static Synced<T> Register<T>(ConfigEntry<T> entry, T vanilla)
        {
            var synced = new Synced<T>(entry, vanilla);
            Settings[KeyOf(entry)] = synced;
            return synced;
        }

        internal static PlayerOption<T> RegisterOption<T>(ConfigEntry<T> entry, T vanilla)
        {
            var option = new PlayerOption<T>(entry, vanilla);
            Options[KeyOf(entry)] = option;
            return option;
        }

        /// The server settings this add-on keeps in its own settings file.
        internal static int Count
        {
            get { return Settings.Values.Count(s => !QolMode.Detached(s.Entry)); }
        }

        /// True while this game is a player on somebody else's server.
        internal static bool RemoteSession
        {
            get { return ZNet.instance != null && !ZNet.instance.IsServer(); }
        }

        /// True while the server in play decides the player options too.
        internal static bool OptionsFollowServer
        {
            get
            {
                return RemoteSession && Plugin.ServerControlsPlayerOptions != null
                    && Plugin.ServerControlsPlayerOptions.Value;
            }
        }

        /// Every frame: registers the handlers on a new RPC hub, asks a remote server for its
        /// settings once, follows the server's list of personal choices, and drops the server's
        /// values when the session ends.
        internal static void Pump()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc != null && rpc != _registeredOn)
            {
                _registeredOn = rpc;
                _asked = false;
                rpc.Register<ZPackage>(SendRpc, Receive);
                rpc.Register<ZPackage>(AskRpc, Asked);
            }
            bool remote = RemoteSession;
            if (remote)
            {
                if (!_asked && rpc != null)
                {
                    ZNetPeer server = ZNet.instance.GetServerPeer();
                    if (server != null)
                    {
                        _asked = true;
                        rpc.InvokeRoutedRPC(server.m_uid, AskRpc, new ZPackage());
                    }
                }
                PersonalChoice.Refresh();
                foreach (IPlayerOption option in Options.Values)
                    option.SetPersonal(PersonalChoice.IsPersonal(option.Key));
            }
            else if (_wasRemote)
            {
                foreach (ISynced setting in Settings.Values) setting.ClearServerValue();
                foreach (IPlayerOption option in Options.Values)
                {
                    option.ClearServerValue();
                    option.SetPersonal(false);
                }
                PersonalChoice.Reset();
                _asked = false;
                Plugin.Log.LogInfo("Left the server, so CysaRa QoL uses your own settings again.");
            }
            bool joined = remote && !_wasRemote, left = !remote && _wasRemote;
            _wasRemote = remote;
            if (joined || left) ServerValuesChanged?.Invoke();
        }

        /// The server sends every setting to everyone, after its settings file was read again.
        internal static void PushToEveryone()
        {
            if (!IsServer() || ZRoutedRpc.instance == null) return;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, SendRpc, Package(true, All()));
        }

        /// Settings changed in play: the server sends the ones that are its to decide to everyone.
        internal static void RaiseLocalChange(List<ConfigEntryBase> changed)
        {
            if (changed == null || changed.Count == 0 || !IsServer() || ZRoutedRpc.instance == null) return;
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (ConfigEntryBase entry in changed)
            {
                if (entry?.Definition == null) continue;
                string key = KeyOf(entry);
                if (Settings.TryGetValue(key, out ISynced setting) && setting.Entry == entry)
                    pairs.Add(new KeyValuePair<string, string>(key, setting.SerializeLocal()));
                else if (Options.TryGetValue(key, out IPlayerOption option))
                    pairs.Add(new KeyValuePair<string, string>(key, option.SerializeShared()));
            }
            if (pairs.Count == 0) return;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, SendRpc, Package(false, pairs));
        }

        /// Server settings the file did not have start at the game's own value. Gives their keys.
        internal static List<string> StartMissingAtVanilla(HashSet<string> onDisk)
        {
            var added = new List<string>();
            foreach (KeyValuePair<string, ISynced> pair in Settings)
            {
                if (onDisk.Contains(pair.Key) || QolMode.Detached(pair.Value.Entry)) continue;
                pair.Value.SetToVanilla();
                added.Add(pair.Value.Entry.Definition.Key);
            }
            return added;
        }

        /// A setting of the add-on's own file, by its "Section/Key" or its name alone: the value in
        /// force and the player's own.
        internal static string Describe(string name)
        {
            ConfigFile file = QolMode.Real;
            foreach (ConfigDefinition definition in file != null ? file.Keys : new ConfigDefinition[0])
            {
                string key = definition.Section + "/" + definition.Key;
                if (!Named(key, name)) continue;
                if (Settings.TryGetValue(key, out ISynced setting) && setting.Entry.ConfigFile == file)
                    return key + " = " + setting.SerializeEffective() + " (your own: " + setting.SerializeLocal()
                        + (RemoteSession ? "; the server decides it)" : ")");
                if (Options.TryGetValue(key, out IPlayerOption option))
                    return key + " = " + option.SerializeEffective() + " (your own: " + option.SerializeLocal() + ")";
                return key + " = " + file[definition].GetSerializedValue();
            }
            return name + " is not a setting of CysaRa QoL.";
        }

        private static bool Named(string key, string name)
        {
            return string.Equals(key, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(PersonalChoice.ShortName(key), name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsServer()
        {
            return ZNet.instance != null && ZNet.instance.IsServer();
        }

        private static IEnumerable<KeyValuePair<string, string>> All()
        {
            foreach (KeyValuePair<string, ISynced> pair in Settings)
                yield return new KeyValuePair<string, string>(pair.Key, pair.Value.SerializeLocal());
            // A held option shares the game's own value, not the server's own choice.
            foreach (KeyValuePair<string, IPlayerOption> pair in Options)
                yield return new KeyValuePair<string, string>(pair.Key, pair.Value.SerializeShared());
        }

        private static ZPackage Package(bool full, IEnumerable<KeyValuePair<string, string>> pairs)
        {
            List<KeyValuePair<string, string>> list = pairs.ToList();
            var package = new ZPackage();
            package.Write(full);
            package.Write(list.Count);
            foreach (KeyValuePair<string, string> pair in list)
            {
                package.Write(pair.Key);
                package.Write(pair.Value ?? "");
            }
            return package;
        }

        /// On the server: a player asked for the settings, so they get every one.
        private static void Asked(long sender, ZPackage package)
        {
            if (!IsServer() || ZRoutedRpc.instance == null) return;
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, SendRpc, Package(true, All()));
        }

        /// On a player: the server's values, taken only from the server itself.
        private static void Receive(long sender, ZPackage package)
        {
            if (!RemoteSession) return;
            ZNetPeer server = ZNet.instance.GetServerPeer();
            if (server == null || server.m_uid != sender) return;
            bool full = package.ReadBool();
            int count = package.ReadInt();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < count; i++)
            {
                string key = package.ReadString();
                string value = package.ReadString();
                seen.Add(key);
                if (Settings.TryGetValue(key, out ISynced setting)) setting.ApplyServerValue(value);
                else if (Options.TryGetValue(key, out IPlayerOption option)) option.ApplyServerValue(value);
            }
            if (!full)
            {
                Plugin.Detail("The server changed " + count + " setting(s).");
                ServerValuesChanged?.Invoke();
                return;
            }
            // A setting the server did not send is one it does not have: the game's own value holds.
            foreach (KeyValuePair<string, ISynced> pair in Settings)
                if (!seen.Contains(pair.Key)) pair.Value.ClearServerValue();
            foreach (KeyValuePair<string, IPlayerOption> pair in Options)
                if (!seen.Contains(pair.Key)) pair.Value.ClearServerValue();
            Plugin.Log.LogInfo("The server sent its settings: " + count
                + " of them are in force while you are connected.");
            ServerValuesChanged?.Invoke();
        }
    }
}
