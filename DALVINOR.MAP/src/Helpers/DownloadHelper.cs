using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Helpers
{
    public static class DownloadHelper
    {
        public static bool IsPdfUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                var urlLower = url.ToLowerInvariant();

                if (urlLower.Contains("/LinkClick.aspx".ToLowerInvariant()))
                {
                    return true;
                }

                if (urlLower.Contains("/FileId/".ToLowerInvariant()))
                {
                    return true;
                }

                if (urlLower.Contains(".pdf".ToLowerInvariant()))
                {
                    return true;
                }

                if (urlLower.Contains("/Portals/0/Public/DEPT/COMMUNICATIONS/Documents/".ToLowerInvariant()))
                {
                    return true;
                }
            }

            return false;
        }

        public static FileType GetFileType(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                var urlLower = url.ToLowerInvariant();

                if (urlLower.Contains("/Flightline".ToLowerInvariant()))
                {
                    return FileType.Flightline;
                }

                if (urlLower.Contains("/Portals/0/Public/DEPT/COMMUNICATIONS/Documents/".ToLowerInvariant()))
                {
                    return FileType.Flightline;
                }

                if (urlLower.Contains("/Portals/0/Publications/Flightline/".ToLowerInvariant()))
                {
                    return FileType.Flightline;
                }

                if (urlLower.Contains("/ContractResources".ToLowerInvariant()))
                {
                    return FileType.ContractFile;
                }

                if (urlLower.Contains("/Indexes/Seniority-Integration".ToLowerInvariant()))
                {
                    return FileType.SeniorityIntegration;
                }
            }

            return FileType.Other;
        }

        public static async Task DeleteDuplicateDocumentAsync(string name, FileType fileType)
        {
            string lowerFilename = name.ToLowerInvariant();
            switch (fileType)
            {
                case FileType.ContractFile:
                    var savedContractFiles = await App.ContractFileRepo.GetAsync<ContractFile>(contractFile => contractFile.Name.ToLower() == lowerFilename);
                    if (savedContractFiles.IsNotNullOrEmpty())
                    {
                        foreach (var savedContractFile in savedContractFiles)
                        {
                            await App.ContractFileRepo.DeleteAsync(savedContractFile);
                        }
                    }
                    return;
                case FileType.Other:
                    var savedOtherFiles = await App.OtherFileRepo.GetAsync<OtherFile>(otherFile => otherFile.FileName.ToLower() == lowerFilename);
                    if (savedOtherFiles.IsNotNullOrEmpty())
                    {
                        foreach (var savedOtherFile in savedOtherFiles)
                        {
                            await App.OtherFileRepo.DeleteAsync(savedOtherFile);
                        }
                    }
                    break;
            }
        }

        public static async Task<BaseFile> SaveFileToDbAsync(string name, string filename, string downloadDate, string contentType, FileType fileType, string season = null, string year = null)
        {
            string lowerFilename = filename.ToLowerInvariant();

            switch (fileType)
            {
                case FileType.Flightline:
                    // Flightline files must be deleted and then re-added so that the file 
                    // will be found again by SearchRepopulator/FlightlineSearchRepopulator                
                    var savedFlightline = await App.FlightlineRepo.GetAsync(flightline => flightline.Name.ToLower() == lowerFilename);
                    if (savedFlightline != null && savedFlightline.Id > 0)
                    {
                        await App.FlightlineRepo.DeleteAsync(savedFlightline);
                    }
                    
                    var flightline = new Flightline
                    {
                        Name = string.IsNullOrEmpty(name) ? string.Empty : name,
                        FileName = string.IsNullOrEmpty(filename) ? string.Empty : filename,
                        DownloadDate = string.IsNullOrEmpty(downloadDate) ? string.Empty : downloadDate,
                        ContentType = string.IsNullOrEmpty(contentType) ? string.Empty : contentType,
                        Season = string.IsNullOrEmpty(season) ? string.Empty : season,
                        Year = string.IsNullOrEmpty(year) ? string.Empty : year,
                    };
                    await App.FlightlineRepo.ExecuteSafeAsync(async () => await App.FlightlineRepo.InsertAsync(flightline), nameof(SaveFileToDbAsync));

                    return flightline;
                case FileType.SeniorityIntegration:
                    // Seniority Integration files must be deleted and then re-added so that the file 
                    // will be found again by SearchRepopulator/SeniorityIntFileSearchRepopulator                
                    var savedSeniorityIntegration = await App.SeniorityIntFileRepo.GetAsync(seniorityIntFile => seniorityIntFile.Name.ToLower() == lowerFilename);
                    if (savedSeniorityIntegration != null && savedSeniorityIntegration.Id > 0)
                    {
                        await App.SeniorityIntFileRepo.DeleteAsync(savedSeniorityIntegration);
                    }
                    
                    var seniorityInt = new SeniorityIntFile
                    {
                        Name = string.IsNullOrEmpty(name) ? string.Empty : name,
                        FileName = string.IsNullOrEmpty(filename) ? string.Empty : filename,
                        DownloadDate = string.IsNullOrEmpty(downloadDate) ? string.Empty : downloadDate,
                        ContentType = string.IsNullOrEmpty(contentType) ? string.Empty : contentType
                    };
                    await App.SeniorityIntFileRepo.ExecuteSafeAsync(async () => await App.SeniorityIntFileRepo.InsertAsync(seniorityInt), nameof(SaveFileToDbAsync));

                    return seniorityInt;
                case FileType.ContractFile:
                    var savedContractFile = await App.ContractFileRepo.GetAsync(cont => cont.FileName.ToLower() == lowerFilename);
                    if (savedContractFile != null && savedContractFile.Id > 0)
                    {
                        await App.ContractFileRepo.DeleteAsync(savedContractFile);
                    }
                    
                    var contract = new ContractFile
                    {
                        Name = string.IsNullOrEmpty(name) ? string.Empty : name,
                        FileName = string.IsNullOrEmpty(filename) ? string.Empty : filename,
                        DownloadDate = string.IsNullOrEmpty(downloadDate) ? string.Empty : downloadDate,
                        ContentType = string.IsNullOrEmpty(contentType) ? string.Empty : contentType,
                    };
                    await App.ContractFileRepo.ExecuteSafeAsync(async () => await App.ContractFileRepo.InsertAsync(contract), nameof(SaveFileToDbAsync));

                    return contract;
                case FileType.Other:
                    var savedOtherFile = await App.OtherFileRepo.GetAsync(oth => oth.FileName.ToLower() == lowerFilename);
                    if (savedOtherFile != null && savedOtherFile.Id > 0)
                    {
                        await App.OtherFileRepo.DeleteAsync(savedOtherFile);
                    }
                    
                    var otherFile = new OtherFile
                    {
                        Name = string.IsNullOrEmpty(name) ? string.Empty : name,
                        FileName = string.IsNullOrEmpty(filename) ? string.Empty : filename,
                        DownloadDate = string.IsNullOrEmpty(downloadDate) ? string.Empty : downloadDate,
                        ContentType = string.IsNullOrEmpty(contentType) ? string.Empty : contentType,
                    };
                    await App.OtherFileRepo.ExecuteSafeAsync(async () => await App.OtherFileRepo.InsertAsync(otherFile), nameof(SaveFileToDbAsync));

                    return otherFile;
                default:
                    break;
            }

            return null;
        }
    }
}
