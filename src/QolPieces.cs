/*
 * Starts the added pieces once: the tree saplings always get a chance, since QolTrees.Start checks
 * its own setting, while the collectors are initialised and hooked to register with the vanilla
 * prefabs, and follow each change of the tar, feather and guck settings from then on, the
 * server's values too.
 */
namespace CysaRa
{
    // Starts the building pieces: the tree saplings, and the collectors, which follow their switches.
    internal static class QolPieces
    {
        private static bool _started;

        internal static void Start()
        {
            if (_started) return;
            _started = true;

            QolTrees.Start();

            CysaRa.Content.Collectors.Init();
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += CysaRa.Content.Collectors.Register;
            foreach (Synced<bool> on in new[] { CysaRa.Content.Collectors.TarOn, CysaRa.Content.Collectors.FeatherOn, CysaRa.Content.Collectors.GuckOn })
                on.Entry.SettingChanged += (_, __) => CysaRa.Content.Collectors.Changed();
            // The server's values change no entry, so they are followed when they arrive.
            ConfigSync.ServerValuesChanged += CysaRa.Content.Collectors.Changed;
        }
    }
}
