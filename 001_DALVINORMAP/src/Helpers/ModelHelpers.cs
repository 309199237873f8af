using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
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
        /// The image file's bytes as Base64, the form a receipt or signature is sent in.
        /// </summary>
        public static string SerializeReceiptImage(string imagePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// Deletes an expense's receipt files; the names are stored joined by ", ".
        /// </summary>
        public static void DeleteReceiptImages(string receiptUris)
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            foreach (var receiptUri in receiptUris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
            {
                fileHelper.DeleteFile(fileHelper.ExternalDocumentStoragePathToFile(receiptUri));
            }
        }
    }
}
