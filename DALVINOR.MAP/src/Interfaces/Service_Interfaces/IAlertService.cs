/*
 * Async alert contract returning a bool; cancelButton defaults to null, so callers may pass only
 * an accept button.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
  public interface IAlertService
  {
    #region Public Methods and Operators
    Task<bool> DisplayAlert(string title, string message, string acceptButton, string cancelButton = null);
    #endregion
  }
}
