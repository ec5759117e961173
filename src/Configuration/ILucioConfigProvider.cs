namespace Solrarel.Configuration
{
    /// <summary>
    /// Interface for the configuration file provider used for Lucio.
    /// </summary>
    public interface ILucioConfigProvider : System.IDisposable
    {
        /// <summary>
        /// Loads all settings from the configuration file.
        /// </summary>
        void Load();

        /// <summary>
        /// Writes an application's configuration to a persistent location.
        /// </summary>
        void Save();

        /// <summary>
        /// Data persisted between sessions.
        /// </summary>
        PersistentState Persistent
        {
            // Read-only; change the returned state and call Save to persist it.
            get;
        }

        /// <summary>
        /// The configuration profiles, and which one is active.
        /// </summary>
        ConfigurationProfiles Profiles
        {
            // Read-only; call Load before use so the profiles reflect the file.
            get;
        }
    }
}
