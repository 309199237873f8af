/*
 * Lists and deletes documents already stored on the device, grouped into four categories.
 * GetDocumentsAsync loads each category from its repository on App into a titled BaseListGroup.
 * Each group setter raises change notifications both for itself and for GroupedGroups, which is
 * rebuilt on every read from only the non-empty groups. The delete methods remove the database
 * record, then the list item, then the stored file. File-system work goes through an IFileHelper
 * resolved lazily from DependencyService, and failures are logged with App Center Crashes and
 * turned into message strings, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class DownloadManagementViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Null until first needed; each method that uses it first assigns it from
        /// DependencyService if it is still null.
        /// </summary>
        private IFileHelper _fileHelper;

        private BaseListGroup<BaseFile> _flightlines;
        private BaseListGroup<BaseFile> _contractFiles;
        private BaseListGroup<BaseFile> _seniorityIntFiles;
        private BaseListGroup<BaseFile> _otherFiles;

        #endregion //Private fields

        #region Public props

        public BaseListGroup<BaseFile> Flightlines
        {
            // Creates an empty group on first read, so GroupedGroups and the delete loops can read
            // Count or iterate without null checks; this lazy creation raises no notification.
            get { return _flightlines ?? (_flightlines = new BaseListGroup<BaseFile>()); }
            set
            {
                // Reference comparison: assigning the same instance again raises no notifications.
                if (_flightlines == value) return;
                _flightlines = value;
                OnPropertyChanged(nameof(Flightlines));
                // GroupedGroups has no backing field, so its change notification is raised from
                // each group setter.
                OnPropertyChanged(nameof(GroupedGroups));
            }
        }

        public BaseListGroup<BaseFile> ContractFiles
        {
            get { return _contractFiles ?? (_contractFiles = new BaseListGroup<BaseFile>()); }
            set
            {
                if (_contractFiles == value) return;
                _contractFiles = value;
                OnPropertyChanged(nameof(ContractFiles));
                OnPropertyChanged(nameof(GroupedGroups));
            }
        }

        public BaseListGroup<BaseFile> SeniorityIntFiles
        {
            get { return _seniorityIntFiles ?? (_seniorityIntFiles = new BaseListGroup<BaseFile>()); }
            set
            {
                if (_seniorityIntFiles == value) return;
                _seniorityIntFiles = value;
                OnPropertyChanged(nameof(SeniorityIntFiles));
                OnPropertyChanged(nameof(GroupedGroups));
            }
        }

        public BaseListGroup<BaseFile> OtherFiles
        {
            get { return _otherFiles ?? (_otherFiles = new BaseListGroup<BaseFile>()); }
            set
            {
                if (_otherFiles == value) return;
                _otherFiles = value;
                OnPropertyChanged(nameof(OtherFiles));
                OnPropertyChanged(nameof(GroupedGroups));
            }
        }

        /// <summary>
        /// Builds a new collection on each read in fixed order (flightlines, contracts, seniority
        /// integration, other), skipping empty groups; with only contracts and other documents
        /// loaded it holds two entries. Removing items through a group's Remove raises no
        /// GroupedGroups notification; only replacing a group does.
        /// </summary>
        public ObservableCollection<BaseListGroup<BaseFile>> GroupedGroups
        {
            get
            {
                var list = new ObservableCollection<BaseListGroup<BaseFile>>();
                if (Flightlines.Count > 0)
                    list.Add(Flightlines);
                if (ContractFiles.Count > 0)
                    list.Add(ContractFiles);
                if (SeniorityIntFiles.Count > 0)
                    list.Add(SeniorityIntFiles);
                if (OtherFiles.Count > 0)
                    list.Add(OtherFiles);
                return list;
            }
        }

        #endregion //Public props

        #region ctor

        public DownloadManagementViewModel() { }

        #endregion //ctor

        #region Public methods

        /// <summary>
        /// Returns null on success or a user-facing message on failure; groups are replaced one
        /// after another, so if a later repository call throws, the earlier groups keep their new
        /// contents.
        /// </summary>
        public async Task<string> GetDocumentsAsync()
        {
            try
            {
                //Get flightlines
                var flightlines = await App.FlightlineRepo.AllAsync();
                Flightlines = new BaseListGroup<BaseFile>(flightlines, "Flightlines");

                //Get contracts
                var contracts = await App.ContractFileRepo.AllAsync();
                ContractFiles = new BaseListGroup<BaseFile>(contracts, "Contracts");

                //Get sen int docs
                var senInts = await App.SeniorityIntFileRepo.AllAsync();
                SeniorityIntFiles = new BaseListGroup<BaseFile>(senInts, "Seniority Integration Documents");

                //Get other docs
                var otherDocs = await App.OtherFileRepo.AllAsync();
                OtherFiles = new BaseListGroup<BaseFile>(otherDocs, "Other Documents");

                return null;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return ex.GetInnerExceptionsForDebugOrQa("An exception occurred while attempting to load all downloaded documents.", "Contact the IT Help Desk if the problem persists.");
            }
        }


        public string GetFilePath(string filename)
        {
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

            return _fileHelper.ExternalStoragePathToFile(filename);
        }


        public bool DoesFileExist(string filePath)
        {
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

            // Uses the two-argument Exists overload, which returns a bool directly rather than
            // reporting through a callback.
            return _fileHelper.Exists(filePath, true);
        }


        /// <summary>
        /// Open file in 3rd party app (e.g. certified PDF viewer - iOS only)
        /// </summary>
        public async Task<string> ShowIn3RdPartyAppAsync(string filename, string contentType)
        {
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

            try
            {
                return await _fileHelper.OpenIn3RdPartyAppAsync(filename, contentType);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return ex.GetInnerExceptionsForDebugOrQa($"An unknown exception occurred while trying to show the document. File Name: {filename} Content type: {contentType}", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }


        /// <summary>
        /// Synchronous despite the name: the call is queued on the main thread and null is returned
        /// at once. The try covers only the queuing, so anything thrown later inside the lambda
        /// happens outside this catch, and the result of OpenWith3RdPartyAppsAsync is not awaited.
        /// </summary>
        public string SendDocumentToOpenWithMenuAsync(string filePath)
        {
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _fileHelper.OpenWith3RdPartyAppsAsync(filePath);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return ex.GetInnerExceptionsForDebugOrQa("An exception occurred while trying to show options for opening the document.", "Try again and contact the IT Help Desk if the problem persists.");
            }

            return null;
        }


        /// <summary>
        /// Each loop walks a ToList snapshot because every delete removes the item from the group
        /// being iterated, which would otherwise break enumeration. The casts expect each group to
        /// hold the type its repository returns, as GetDocumentsAsync loads them.
        /// </summary>
        public async Task DeleteAllFilesAsync()
        {
            foreach (var file in Flightlines.ToList())
            {
                await DeleteFlightlineAsync((Flightline)file);
            }

            foreach (var file in ContractFiles.ToList())
            {
                await DeleteContractAsync((ContractFile)file);
            }

            foreach (var file in SeniorityIntFiles.ToList())
            {
                await DeleteSeniorityIntAsync((SeniorityIntFile)file);
            }

            foreach (var file in OtherFiles.ToList())
            {
                await DeleteOtherFileAsync((OtherFile)file);
            }
        }


        /// <summary>
        /// If the repository delete throws, the list and the file are left untouched; a failure
        /// deleting the file itself is only logged in DeleteFile.
        /// </summary>
        public async Task DeleteFlightlineAsync(Flightline flightline)
        {
            await App.FlightlineRepo.DeleteAsync(flightline);
            Flightlines.Remove(flightline);
            DeleteFile(flightline.FileName, FileType.Flightline); //Delete physical file from storage
        }


        public async Task DeleteContractAsync(ContractFile contractFile)
        {
            await App.ContractFileRepo.DeleteAsync(contractFile);
            ContractFiles.Remove(contractFile);
            DeleteFile(contractFile.FileName, FileType.ContractFile); //Delete physical file from storage
        }


        public async Task DeleteSeniorityIntAsync(SeniorityIntFile seniorityIntFile)
        {
            await App.SeniorityIntFileRepo.DeleteAsync(seniorityIntFile);
            SeniorityIntFiles.Remove(seniorityIntFile);
            DeleteFile(seniorityIntFile.FileName, FileType.SeniorityIntegration); //Delete physical file from storage
        }


        public async Task DeleteOtherFileAsync(OtherFile otherFile)
        {
            await App.OtherFileRepo.DeleteAsync(otherFile);
            OtherFiles.Remove(otherFile);
            DeleteFile(otherFile.FileName, FileType.Other); //Delete physical file from storage
        }

        #endregion //Public methods

        #region Private methods

        /// <summary>
        /// Errors are logged and swallowed, so a failed file removal still leaves the database
        /// record and list entry already gone.
        /// </summary>
        private void DeleteFile(string filename, FileType fileType)
        {
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

            try
            {
                _fileHelper.DeleteFile(filename, null, fileType);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion //Private methods
    }
}
