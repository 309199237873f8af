/*
 * Generic read and update contract where a ServiceResult.DynamicEnum value selects which item is
 * fetched or put, both calls returning a ServiceResult.
 */
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
  public interface IDynamicService
  {
    #region Public Methods and Operators

    /// <summary>
    /// urlParams is optional and defaults to null.
    /// </summary>
    Task<Data.Models.ServiceResult> GetDynamicItemAsync(Data.Models.ServiceResult.DynamicEnum dynamicType, CancellationToken cancellationToken, string urlParams = null);

    /// <summary>
    /// itemToUpdate is typed object, so the compiler does not check it against dynamicType.
    /// </summary>
    Task<Data.Models.ServiceResult> PutDynamicItemAsync(Data.Models.ServiceResult.DynamicEnum dynamicType, object itemToUpdate, CancellationToken cancellationToken);

    #endregion
  }
}
