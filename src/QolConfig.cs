/*
 * Binds settings for the plug-in. A setting the add-on keeps (QolMode.Keeps) goes into the real
 * settings file; every other one, a setting of the full mod that the add-on does not run, goes into
 * a detached file that is never read or written, so the real file holds only the add-on's own.
 */
using System.IO;
using BepInEx.Configuration;

namespace CysaRa
{
    internal sealed class QolConfig
    {
        private readonly ConfigFile _real;
        private ConfigFile _detached;

        internal QolConfig(ConfigFile real)
        {
            _real = real;
            QolMode.Real = real;
        }

        internal ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        internal ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            return FileFor(section, key).Bind(section, key, defaultValue, description);
        }

        private ConfigFile FileFor(string section, string key)
        {
            if (QolMode.Keeps(section, key)) return _real;
            if (_detached == null)
            {
                // A path beside the real file that is never saved to: nothing here reaches the disk.
                _detached = new ConfigFile(Path.Combine(Path.GetDirectoryName(_real.ConfigFilePath),
                    "cysara.qol.detached.cfg"), false);
                _detached.SaveOnConfigSet = false;
            }
            return _detached;
        }
    }
}
