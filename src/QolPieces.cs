/*
 * Starts the added pieces once: the tree saplings always get a chance, since QolTrees.Start checks
 * its own setting, while the collectors are initialised and hooked to register with the vanilla
 * prefabs only when at least one of the tar, feather or guck settings is on.
 */
namespace CysaRa
{
    // Starts the building pieces: the tree saplings, and the collectors when any of them is switched on.
    internal static class QolPieces
    {
        private static bool _started;

        internal static void Start()
        {
            if (_started) return;
            _started = true;

            QolTrees.Start();

            if (CysaRa.Content.Collectors.TarOn.Value
                || CysaRa.Content.Collectors.FeatherOn.Value
                || CysaRa.Content.Collectors.GuckOn.Value)
            {
                CysaRa.Content.Collectors.Init();
                Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += CysaRa.Content.Collectors.Register;
            }
        }
    }
}
