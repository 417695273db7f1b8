/*
 * Display hints that a configuration manager reads from a setting's tags, by field name.
 */
namespace CysaRa
{
    internal sealed class ConfigurationManagerAttributes
    {
        /// False hides the setting from a configuration manager; it stays in the file.
        public bool? Browsable;
    }
}
