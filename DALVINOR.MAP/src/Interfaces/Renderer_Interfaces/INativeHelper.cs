using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    /// <summary>
    /// Provides access to native device element functionality, save and simple load shared application settings.
    /// </summary>
    public interface INativeHelper
    {
        /// <summary>
        /// Shows the name email draft in the native e-mail application
        /// </summary>
        /// <param name="subject">Subject.</param>
        /// <param name="body">Body.</param>
        /// <param name="html">If set to <c>true</c> html.</param>
        /// <param name="to">To recipients separated by comma.</param>
        bool ShowEmailDraft(string subject, string body, bool html, string to);

        /// <summary>
        /// Dismisses the keyboard asynchronous.
        /// </summary>
        /// <returns>The keyboard asynchronous.</returns>
        Task<bool> DismissKeyboardAsync();

        /// <summary>
        /// Sets the application badge.
        /// </summary>
        /// <param name="newAppBadgeNumber">New application badge number.</param>
        void SetAppBadge(int newAppBadgeNumber);

        /// <summary>
        /// Gets the application badge.
        /// </summary>
        /// <returns>The application badge.</returns>
        int GetAppBadge();

        /// <summary>
        /// Gets the build number, which is the patch version of the application.
        /// </summary>
        /// <returns>The build number.</returns>
        string GetBuildNumber();

        /// <summary>
        /// Gets the os version.
        /// </summary>
        /// <returns>The os version.</returns>
        string GetOsVersion();

        /// <summary>
        /// Gets the build os string, which is a combination of patch version of the application  and os version.
        /// </summary>
        /// <returns>The build os string.</returns>
        string GetBuildOsString();

        /// <summary>
        /// Returns the system animation duration.
        /// </summary>
        /// <returns>The system animation duration.</returns>
        float GetSystemAnimationDuration();

        /// <summary>
        /// Opens this app's page in the platform store; the result reports whether the page could
        /// be opened.
        /// </summary>
        bool OpenAppStorePage();

        /// <summary>
        /// Run background task as asynchronous.
        /// </summary>
        /// <param name="task">Task.</param>
        Task RunAsBackgroundTaskAsync(Task task);

        Task<T> RunAsBackgroundTaskAsync<T>(Task<T> task);

        /// <summary>
        /// Adds the image file to the device's photo gallery; the result reports whether it was added.
        /// </summary>
        bool AddPhotoGalleryImage(string filePath);

        /// <summary>
        /// Deletes the cookies of the device's web views.
        /// </summary>
        void DeleteAllCookies();
    }
}
