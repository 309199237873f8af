// Stand-in for Acr.UserDialogs.IUserDialogs: the dialogs the app calls.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);

        Task AlertAsync(string message, string title = null, string okText = null);
    }
}
