using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// An expense's attached documents as the list modal shows them, with their stored file names.
    /// </summary>
    public class ExpenseReceiptModalViewModel : ViewModelBase
    {
        private readonly IFileHelper _fileHelper;

        public ExpenseReceiptModalViewModel(IEnumerable<ListViewDocument> docs, IEnumerable<string> uris)
        {
            _fileHelper = DependencyService.Get<IFileHelper>();
            Docs = new ObservableCollection<ListViewDocument>(docs ?? Enumerable.Empty<ListViewDocument>());
            Uris = new List<string>(uris ?? Enumerable.Empty<string>());
        }

        public ObservableCollection<ListViewDocument> Docs { get; }

        public List<string> Uris { get; }

        /// <summary>
        /// Takes the document out of the list, with its file name, and deletes its file; a
        /// replacement takes its place in the list.
        /// </summary>
        public Task RemoveDocAsync(ListViewDocument doc, ListViewDocument replacement)
        {
            Uris.Remove(Uris.Find(uri => uri.EndsWith(doc.Name)));
            if (replacement != null)
            {
                Docs.Insert(Docs.IndexOf(doc), replacement);
            }
            Docs.Remove(doc);

            var fileUri = _fileHelper.ExternalDocumentStoragePathToFile(doc.Name);
            if (_fileHelper.Exists(fileUri))
            {
                _fileHelper.DeleteFile(fileUri);
            }
            return Task.CompletedTask;
        }
    }
}
