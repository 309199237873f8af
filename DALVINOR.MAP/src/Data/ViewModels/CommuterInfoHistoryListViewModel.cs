using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// The archived Commuter Info pages, newest first, and their deletion (record and file).
    /// </summary>
    public class CommuterInfoHistoryListViewModel : ViewModelBase
    {
        private readonly IFileHelper _fileHelper = DependencyService.Get<IFileHelper>();

        public List<CommuterInfoFile> CommuterInfoFiles;

        public async Task<List<CommuterInfoFile>> RefreshCommuterInfoFileListAsync()
        {
            CommuterInfoFiles = await App.CommuterInfoFileRepo.AllAsync();
            CommuterInfoFiles.Reverse();
            return CommuterInfoFiles;
        }

        public async Task DeleteCommuterDataAsync(CommuterInfoFile commuterInfoFile)
        {
            DeleteFile(commuterInfoFile);
            await App.CommuterInfoFileRepo.DeleteAsync(commuterInfoFile);
        }

        public async Task DeleteAllCommuterInfoDataAsync()
        {
            foreach (var commuterInfoFile in await App.CommuterInfoFileRepo.AllAsync())
            {
                DeleteFile(commuterInfoFile);
            }
            await App.CommuterInfoFileRepo.DeleteAllAsync();
        }

        private void DeleteFile(CommuterInfoFile commuterInfoFile)
        {
            try
            {
                _fileHelper.DeleteFile(commuterInfoFile.Name, null, FileType.CommuterInfoFile);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }
    }
}
