/*
 * Supplies the version, build and release-notes text for a version information view. The
 * constructor splits the native build string at its first dash into version and build parts, and
 * OnAppearing uses the build part to fetch release notes into MdText.
 */
using DALVINOR.MAP.Helpers;
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class VersionInformationViewModel : ObservableObject
    {
        private string _appVersion;
        private string _appBuild;
        private string _mdText;

        private readonly NotificationAPIHelper _notificationsAPIHelper = new NotificationAPIHelper();
        
        public VersionInformationViewModel()
        {
            try
            {
                var build = DependencyService.Get<INativeHelper>().GetBuildNumber() ?? string.Empty;
                // A build string such as 1.2.3-45 gives version 1.2.3 and build 45. Without a dash
                // IndexOf returns -1 and Substring throws; the catch swallows it, leaving every
                // field null, so the labels read "Version " and "Build ".
                AppVersion = build.Substring(0, build.IndexOf('-'));
                AppBuild = build.Substring(build.IndexOf('-') + (build.Length > 0 ? 1 : 0));
                _mdText = string.Empty;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Being async void, it cannot be awaited and its exceptions do not return to the caller.
        /// After ConfigureAwait(false), MdText may be set off the original synchronization context.
        /// </summary>
        internal async void OnAppearing()
        {
            var token = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
            var response = await ServiceHelpers.GetReleaseNotes(token.Token, _appBuild).ConfigureAwait(false);
            MdText = response.ReleaseNotes?.Replace("\r\n", Environment.NewLine) ?? string.Empty;
        }

        public string AppBuild
        {
            // The getter adds the "Build " prefix while the setter stores the raw value, which
            // OnAppearing sends to the release-notes request.
            get => $"Build {_appBuild}";
            set => SetProperty(ref _appBuild, value);
        }

        public string MdText
        {
            get => _mdText;
            set => SetProperty(ref _mdText, value);
        }

        public string AppVersion
        {
            get => $"Version {_appVersion}";
            set => SetProperty(ref _appVersion, value);
        }

        public string AppEnvironment => "Environment Pilot GA ";

        public bool IsBetaLabelVisible => false;
        public string BetaLabelText => string.Empty;
    }
}
