using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Common.Model
{
    /// <summary>
    /// Builds a ServiceResult in one expression: its fields in the initializer, Result last.
    /// </summary>
    public class ServiceResultInstance
    {
        public ServiceResult ServiceResult { get; } = new ServiceResult();

        public ServiceResult ToServiceResult(bool result)
        {
            ServiceResult.Result = result;
            return ServiceResult;
        }
    }
}
