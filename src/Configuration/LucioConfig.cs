using System;

namespace Solrarel.Configuration
{
    /// <summary>
    /// Responsible for managing persistent app state and settings
    /// </summary>
    public static class LucioConfig
    {
        #region Private Members

        /// <summary>
        /// Static, so one provider serves the whole process; it stays null until Init and again
        /// after Close.
        /// </summary>
        private static ILucioConfigProvider configProvider;

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Intialize the provider
        /// </summary>
        /// <param name="configProvider">The configuration provider to use to load/save configuration</param>
        public static ILucioConfigProvider Init(ILucioConfigProvider configProvider)
        {
            // Replaces any earlier provider without closing it; passing null leaves the class
            // uninitialized, so later access throws.
            LucioConfig.configProvider = configProvider;
            return configProvider;
        }

        /// <summary>
        /// Tear down the configuration provider
        /// </summary>
        public static void Close()
        {
            // After this, Persistent, Profiles and Save throw until Init is called again.
            LucioConfig.configProvider = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Validate the instance and invoke a method
        /// </summary>
        private static void CheckInst(Action toExecute)
        {
            // Fails fast with a clear message instead of a NullReferenceException deep inside a
            // caller.
            if (configProvider == null)
                throw new InvalidOperationException("LucioConfig has not been initialized");
            toExecute();
        }

        /// <summary>
        /// Validate the instance and return
        /// </summary>
        private static T CheckInst<T>(Func<T> toExecute)
        {
            if (configProvider == null)
                throw new InvalidOperationException("LucioConfig has not been initialized");
            return toExecute();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public interface to persistent state
        /// </summary>
        public static PersistentState Persistent
        {
            get
            {
                // The null-conditional never yields null from the provider check here, since
                // CheckInst already threw if it was missing; a null can still come from the
                // provider's own Persistent.
                return CheckInst<PersistentState>(() => { return configProvider?.Persistent; });
            }
        }

        /// <summary>
        /// Profile configurations
        /// </summary>
        public static ConfigurationProfiles Profiles
        {
            get
            {
                return CheckInst<ConfigurationProfiles>(() => { return configProvider?.Profiles; });
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Save the configuration
        /// </summary>
        public static void Save()
        {
            // Save goes through the same check, so saving before Init throws rather than silently
            // doing nothing.
            CheckInst(() => {
                configProvider?.Save();
            });
        }

        #endregion
    }
}
