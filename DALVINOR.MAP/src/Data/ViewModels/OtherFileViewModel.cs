/*
 * Deletes every stored OtherFile record whose file name matches a given name regardless of letter
 * case, finding and removing the records through App.OtherFileRepo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Pages;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class OtherFileViewModel: ViewModelBase
    {
        private IFileHelper _fileHelper;

        public OtherFileViewModel()
        {  
            // The field is still null here, so the ?? always falls through to the Xamarin.Forms
            // DependencyService lookup.
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();

        }

        public async Task DeleteDuplicateOtherFileAsync(string filename)
        {
            // The argument must not be null; lowercasing both it and each stored name makes
            // "Report.PDF" match "report.pdf".
            var lowercaseOtherFile = filename.ToLowerInvariant();

            List<OtherFile> OtherFile = await App.OtherFileRepo.GetAsync<OtherFile>(
                otherFile => otherFile.FileName.ToLower() == lowercaseOtherFile);

            if (OtherFile != null && OtherFile.Count > 0)
            {
                foreach (var file in OtherFile)
                {
                    await App.OtherFileRepo.DeleteAsync(file);
                }
            }
        }
    }
}
