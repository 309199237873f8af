namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    /// <summary>
    /// Settings implementation.
    /// </summary>
    public interface ISettingsImplementation
    {
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        ISettingsImplementation GetInstance();

        /// <summary>
        /// Checks for key exists.
        /// </summary>
        /// <returns><c>true</c>, if for key was checked, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        bool CheckForKey(string key);

        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <returns>The value or default.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        T GetValueOrDefault<T>(string key, T defaultValue = default);

        /// <summary>
        /// Adds or update value.
        /// </summary>
        /// <returns><c>true</c>, if or update value was added, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        bool AddOrUpdateValue<T>(string key, T value);

        /// <summary>
        /// Remove the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        void Remove(string key);

        /// <summary>
        /// Removes all.
        /// </summary>
        void RemoveAll();

        // Settings read and written under their own names (Dashboard).
        bool ShouldRegisterForNotifications { get; }

        string LastSavedVersionAndBuild { get; }

        bool ShowOnboardingPagePage { get; }

        bool DontShowOnboardingAtStartup { get; }

        bool FirstTimeLoading { get; }

        bool FirstTimeOpeningDashboardPage { get; }
    }
}
