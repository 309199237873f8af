using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public static class ModelHelpers
    {
        /// <summary>
        /// Used to update tables when adding new columns in SQLITE.
        /// Please see this page for more information as to why this is necessary:
        /// https://forums.xamarin.com/discussion/25458/sqlite-new-columns-not-added
        /// </summary>
        /// <typeparam name="T">Must be a model class whose corresponding database table requires updating.</typeparam>
        public static async Task<string> UpdateTableSchemaAsync<T>() where T : class, new()
        {
            IGenericRepository<T> genericRepo = new GenericRepository<T>();

            try
            {
                List<T> savedObjects = await genericRepo.AllAsync();

                if (savedObjects.IsNotNullOrEmpty())
                {
                    await genericRepo.DropTableAsync();
                    await genericRepo.CreateTableAsync();
                    await genericRepo.InsertAllAsync(savedObjects);
                }
                else
                {
                    await genericRepo.DropTableAsync();
                    await genericRepo.CreateTableAsync();
                }

                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return "An error occurred while attempting to update the " + typeof(T).Name + " data.";
            }
        }

        /// <summary>
        /// The server's node list as cost centres, each of the class its group id names: 2
        /// domiciles, 3 committees, 4 departments, any other (1 PAC, 1008 other) other cost centres.
        /// </summary>
        public static List<BaseClaimGroup> ToCostCenterList(List<BaseClaimGroupDto> claimGroupsDto)
        {
            var costCenters = new List<BaseClaimGroup>();
            foreach (var dto in claimGroupsDto ?? new List<BaseClaimGroupDto>())
            {
                BaseClaimGroup costCenter;
                switch (dto.GroupId)
                {
                    case 2:
                        costCenter = new Domicile();
                        break;
                    case 3:
                        costCenter = new Committee();
                        break;
                    case 4:
                        costCenter = new Department();
                        break;
                    default:
                        costCenter = new OtherCostCenter { GroupId = dto.GroupId };
                        break;
                }

                costCenter.Id = dto.Node;
                costCenter.Name = dto.HqDesg;
                costCenter.Type = ClaimGroupSource.NodeId;
                costCenters.Add(costCenter);
            }

            return costCenters;
        }

        public static List<Department> ToDepartmentList(List<BaseClaimGroup> claimGroups)
        {
            return claimGroups.Select(group => new Department { Id = group.Id, Name = group.Name, Type = group.Type }).ToList();
        }

        public static List<Domicile> ToDomicileList(List<BaseClaimGroup> claimGroups)
        {
            return claimGroups.Select(group => new Domicile { Id = group.Id, Name = group.Name, Type = group.Type }).ToList();
        }

        public static List<Committee> ToCommitteeList(List<BaseClaimGroup> claimGroups)
        {
            return claimGroups.Select(group => new Committee { Id = group.Id, Name = group.Name, Type = group.Type }).ToList();
        }

        public static List<OtherCostCenter> ToOtherCostCenterList(List<BaseClaimGroup> claimGroups)
        {
            return claimGroups.Select(group => new OtherCostCenter { Id = group.Id, Name = group.Name, GroupId = group.GroupId, Type = group.Type }).ToList();
        }

        /// <summary>
        /// The image file's bytes as Base64, the form a receipt or signature is sent in.
        /// </summary>
        public static string SerializeReceiptImage(string imagePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// Deletes an expense's receipt files; the names are stored joined by ", ". An entry of a
        /// receipt not downloaded yet (a historical claim's "0") is no file of the phone's.
        /// </summary>
        public static void DeleteReceiptImages(string receiptUris)
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            foreach (var receiptUri in receiptUris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
            {
                var path = fileHelper.ExternalDocumentStoragePathToFile(receiptUri);
                if (fileHelper.Exists(path))
                {
                    fileHelper.DeleteFile(path);
                }
            }
        }
    }
}
