/*
 * Retrieves cost-center claim groups for a set of category ids from the server and keeps
 * per-category copies in local repositories for offline use. GetCostCentersAsync sends one request
 * with the ids joined by commas, turns the JSON into claim groups on a worker thread and adds the
 * hard-coded committees. If the request fails or returns nothing, it falls back to
 * GetLocalCostCentersAsync, which builds the list from the GetLocal methods; each of those reads
 * one repository and substitutes built-in defaults when it is empty. The Process methods convert
 * claim groups to one category, sort them by name and replace or extend that category's table.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class ClaimGroupViewModel
    {
        public ClaimGroupViewModel()
        {

        }


        /// <summary>
        /// Returns the groups together with an ErrorMessage. When the server call fails or comes
        /// back empty, ItemList is still filled from local data, so callers get a usable list and a
        /// reason. For example, ids [2, 4] are sent as "2,4".
        /// </summary>
        public async Task<ItemListReturn<BaseClaimGroup>> GetCostCentersAsync(List<int> costsCenterIds)
        {
            ItemListReturn<BaseClaimGroup> returnObj = new ItemListReturn<BaseClaimGroup>();

            ServiceResult result = await ExpenseHelpers.PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.CostCenters, "retrieve new Cost Center info",
                null, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token, string.Join(",", costsCenterIds));

            // The timestamp is stamped before the result is checked, so a failed attempt also
            // counts as a refresh.
            App.CostCenterRefreshTimeStamp = DateTime.UtcNow;

            if (result.Result == false)
            { 
                returnObj.ErrorMessage = result.ValidationErrors;
                returnObj.ItemList = await GetLocalCostCentersAsync(costsCenterIds);
                return returnObj;
            }

            if (string.IsNullOrEmpty(result.JsonResponse))
            {
                returnObj.ErrorMessage = "Retrieved Cost Center data appears to be empty.";
                returnObj.ItemList = await GetLocalCostCentersAsync(costsCenterIds);
                return returnObj;
            }

            // NOTE: this will take longer as the select item lists need to be built, do on separate thread
            List<BaseClaimGroupDto> claimGroupsDto =
                    await Task.Run(() =>
                    {
                        return JsonConvert.DeserializeObject<List<BaseClaimGroupDto>>(result.JsonResponse);
                    }).ConfigureAwait(false);

            // Hard-coded committees are added only on this server path. Local data gets them only
            // when the committee table is empty and defaults are used.
            returnObj.ItemList = ModelHelpers.ToCostCenterList(claimGroupsDto);

            // add committees
            returnObj.ItemList.AddRange(Committee.GetHardCodedCommittees());

            return returnObj;
        }


        /// <summary>
        /// Sorts the caller's list in place, so groups come out in ascending id order. Ids 1 and
        /// 1008 are the exception: they load the other cost centers once, and those are always
        /// appended last. For [1008, 4, 2], the list is sorted to [2, 4, 1008] and yields
        /// domiciles, then departments, then others. Unknown ids add nothing. A repeated 2, 3 or 4
        /// adds that category twice.
        /// </summary>
        public async Task<List<BaseClaimGroup>> GetLocalCostCentersAsync(List<int> costsCenterIds)
        {
            List<BaseClaimGroup> claimGroup = new List<BaseClaimGroup>();

            costsCenterIds.Sort();

            List<OtherCostCenter> otherCostCenters = null;

            foreach (int i in costsCenterIds)
            {
                switch (i)
                {
                    case 2:  // Dom
                        claimGroup.AddRange((await GetLocalDomicilesAsync()).OrderBy(x => x.Name));
                        break;
                    case 3:  // Comm
                        claimGroup.AddRange((await GetLocalCommitteesAsync()).OrderBy(x => x.Name));
                        break;
                    case 4:  // Dept
                        claimGroup.AddRange((await GetLocalDepartmentsAsync()).OrderBy(x => x.Name));
                        break;
                    case 1: // PAC, should only exist on the server
                    case 1008:  // Other
                        // The null check lets ids 1 and 1008 together share a single load of the
                        // other cost centers.
                        if (otherCostCenters == null)
                        {
                            otherCostCenters = await GetLocalOthersAsync();
                            otherCostCenters = new List<OtherCostCenter>(otherCostCenters.OrderBy(x => x.Name));
                        }
                        break;
                }
            }

            // Others are appended after the loop. For [1, 2], they still follow the domiciles even
            // though id 1 sorts first.
            if(otherCostCenters != null)
            {
                claimGroup.AddRange(otherCostCenters);
            }

            return claimGroup;
        }


        /// <summary>
        /// Returns null for null or empty input and leaves the table untouched. Otherwise every
        /// stored department is deleted before the new ones are inserted. Only the insert runs
        /// inside ExecuteSafeAsync, and its row count is not examined, so the sorted list is
        /// returned either way.
        /// </summary>
        public async Task<List<Department>> ProcessDepartmentsAsync(List<BaseClaimGroup> deptClaimGroups)
        {
            if (deptClaimGroups.IsNullOrEmpty())
            {
                return null;
            }

            List<Department> departments = ModelHelpers.ToDepartmentList(deptClaimGroups).OrderBy(x => x.Name).ToList();

            await App.DepartmentRepo.DeleteAllAsync();

            await App.DepartmentRepo.ExecuteSafeAsync<int>(async () =>
            {
                return await App.DepartmentRepo.InsertAllAsync(departments);
            }, "ProcessDepartmentsAsync");

            return departments;
        }
        /// <summary>
        /// Works the same way as ProcessDepartmentsAsync, using the domicile table.
        /// </summary>
        public async Task<List<Domicile>> ProcessDomicilesAsync(List<BaseClaimGroup> domClaimGroups)
        {
            if (domClaimGroups.IsNullOrEmpty())
            {
                return null;
            }

            List<Domicile> domiciles = ModelHelpers.ToDomicileList(domClaimGroups).OrderBy(x => x.Name).ToList();

            await App.DomicileRepo.DeleteAllAsync();

            await App.DomicileRepo.ExecuteSafeAsync<int>(async () =>
            {
                return await App.DomicileRepo.InsertAllAsync(domiciles);
            }, "ProcessDomicilesAsync");

            return domiciles;
        }

        /// <summary>
        /// Works the same way as ProcessDepartmentsAsync, using the committee table.
        /// </summary>
        public async Task<List<Committee>> ProcessCommitteesAsync(List<BaseClaimGroup> commClaimGroups)
        {
            if (commClaimGroups.IsNullOrEmpty())
            {
                return null;
            }

            List<Committee> committees = ModelHelpers.ToCommitteeList(commClaimGroups).OrderBy(x => x.Name).ToList();

            await App.CommitteeRepo.DeleteAllAsync();

            await App.CommitteeRepo.ExecuteSafeAsync<int>(async () =>
            {
                return await App.CommitteeRepo.InsertAllAsync(committees);
            }, "ProcessCommitteesAsync");

            return committees;
        }

        /// <summary>
        /// When clearTableBeforeInsert is false, the new rows are added to the existing ones, so
        /// several batches can build up in the table.
        /// </summary>
        public async Task<List<OtherCostCenter>> ProcessOthersAsync(List<BaseClaimGroup> otherClaimGroups, bool clearTableBeforeInsert)
        {
            if (otherClaimGroups.IsNullOrEmpty())
            {
                return null;
            }

            List<OtherCostCenter> others = ModelHelpers.ToOtherCostCenterList(otherClaimGroups).OrderBy(x => x.Name).ToList();

            if (clearTableBeforeInsert)
            {
                await App.OtherCostCenterRepo.DeleteAllAsync();
            }

            await App.OtherCostCenterRepo.ExecuteSafeAsync<int>(async () =>
            {
                return await App.OtherCostCenterRepo.InsertAllAsync(others);
            }, "ProcessOthersAsync");

            return others;
        }

        /// <summary>
        /// A null or empty repository result is replaced by the built-in default domiciles. The
        /// result is sorted by name either way.
        /// </summary>
        public async Task<List<Domicile>> GetLocalDomicilesAsync()
        {
            List<Domicile> domiciles = await App.DomicileRepo.AllAsync();

            if (domiciles.IsNullOrEmpty())
            {
                domiciles = Domicile.GetDefaultDomiciles();
            }

            return domiciles.OrderBy(x => x.Name).ToList();
        }

        public async Task<List<Committee>> GetLocalCommitteesAsync()
        {
            List<Committee> committees = await App.CommitteeRepo.AllAsync();

            if (committees.IsNullOrEmpty())
            {
                // Defaults are joined by the hard-coded committees, matching what the server path
                // adds.
                committees = Committee.GetDefaultCommittees();
                committees.AddRange(Committee.GetHardCodedCommittees());
            }

            return committees.OrderBy(x => x.Name).ToList();
        }

        public async Task<List<Department>> GetLocalDepartmentsAsync()
        {
            List<Department> departments = await App.DepartmentRepo.AllAsync();

            if (departments.IsNullOrEmpty())
            {
                departments = Department.GetDefaultDepartments();
            }

            return departments.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Falls back to the default other cost centers when the repository holds none.
        /// </summary>
        public async Task<List<OtherCostCenter>> GetLocalOthersAsync()
        {
            List<OtherCostCenter> others = await App.OtherCostCenterRepo.AllAsync();

            if (others.IsNullOrEmpty())
            {
                others = OtherCostCenter.GetDefaultOtherCostCenters();
            }

            return others.OrderBy(x => x.Name).ToList();
        }
    }
}
