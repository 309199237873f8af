using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// The member's drawn signature, kept as ExpenseSignatureImage.png and sent with each claim.
    /// </summary>
    public class ExpenseSignatureViewModel : ViewModelExpenseBase
    {
        private readonly IFileHelper _fileHelper;

        public ExpenseSignatureViewModel() : this(DependencyService.Get<IFileHelper>()) { }

        public ExpenseSignatureViewModel(IFileHelper fileHelper)
        {
            _fileHelper = fileHelper;
        }

        public byte[] SignatureBytes { get; set; }

        /// <summary>
        /// Writes the signature image; false when it could not be written.
        /// </summary>
        public bool SaveSignatureImageAsync()
        {
            try
            {
                File.WriteAllBytes(_fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png"), SignatureBytes);
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }
    }
}
