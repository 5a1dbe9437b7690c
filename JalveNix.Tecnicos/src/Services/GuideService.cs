using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services.API;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Keeps the equipment guides (PDF manuals) and the consumable parts lists in step with the
    /// server. A group is marked DownloadFile while its files still have to be fetched.
    /// </summary>
    public class GuideService : ServiceBase
    {
        /// <summary>
        /// Home starts a download while the login's "SyncGuides" job may be updating, so the two
        /// take turns instead of saving the same group twice.
        /// </summary>
        private static readonly SemaphoreSlim Running = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Fetches the files of the groups still marked for download, e.g. after an update that
        /// was interrupted.
        /// </summary>
        public async Task StartServiceDownloadGuides()
        {
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            if (user == null)
                return;

            var rest = new RestHelperCore(ServiceURL);
            await Running.WaitAsync();
            try
            {
                foreach (var group in await GuidesRequest.GetGuideGroupDownloadListAsync())
                {
                    await DownloadGuides(user, group, rest, CancellationToken.None);
                }
            }
            finally
            {
                Running.Release();
            }
        }

        /// <summary>
        /// Reads the group list from the server, stores new and changed groups, downloads the files
        /// of the groups that need them, then replaces the consumable parts lists.
        /// </summary>
        public async Task UpdateGuides(CancellationToken token)
        {
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            var rest = new RestHelperCore(ServiceURL);

            await Running.WaitAsync();
            try
            {
                var listGroupDB = (await GuidesRequest.GetAllGuideGroupListAsync()).ToList();
                var listGuideDB = await App.MainDatabase.GetLocalGuideListAsync();

                foreach (var item in await rest.Get<List<GuideServiceModel>>(Endpoints.LIST_FILE_GUIDES + $"?userId={user.Id}"))
                {
                    token.ThrowIfCancellationRequested();

                    // Groups are matched by their Totvs code; an unknown code is a new group.
                    var groupDB = listGroupDB.FirstOrDefault(x => x.CodigoTovts == item.CodigoTotvs);
                    GuideGroup group;
                    if (groupDB == null)
                    {
                        group = new GuideGroup(item);
                        await App.MainDatabase.ConnectionAsync.InsertAsync(group);
                        listGroupDB.Add(group);
                    }
                    else
                    {
                        group = new GuideGroup(groupDB, item, listGuideDB);
                        await App.MainDatabase.ConnectionAsync.UpdateAsync(group);
                    }

                    if (group.DownloadFile)
                    {
                        await DownloadGuides(user, group, rest, token);
                    }
                }

                await UpdateEquipmentParts(user, rest);
            }
            catch (Exception ex)
            {
                await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message);
            }
            finally
            {
                Running.Release();
            }
        }

        /// <summary>
        /// Saves every file of the group into the guides folder and stores its row; the group is
        /// unmarked only when all files were saved.
        /// </summary>
        private async Task DownloadGuides(User user, GuideGroup group, RestHelperCore rest, CancellationToken token)
        {
            try
            {
                var filePathHelper = DependencyService.Get<ILocalFilePathHelper>();
                var defaultFolder = await FileSystem.Current.GetFolderFromPathAsync(filePathHelper.GetDefaultPath());
                var listGuideDB = await App.MainDatabase.GetGuidesListByCodeAsync(group.CodigoTovts);
                var listGuides = await rest.Get<List<GuideFileServiceModel>>(Endpoints.LIST_GUIDES_BY_EQUIPMENT + $"?userId={user.Id}&codigoTotvs={group.CodigoTovts}");

                foreach (var item in listGuides)
                {
                    token.ThrowIfCancellationRequested();

                    // The file comes inside the reply, or else from the manuals address.
                    byte[] fileBytes;
                    if (!string.IsNullOrEmpty(item.FileBase64))
                    {
                        fileBytes = Convert.FromBase64String(item.FileBase64);
                    }
                    else
                    {
                        fileBytes = await new RestHelperCore(GuideURL.TrimEnd('/')).GetFile(item.FileName);
                    }

                    // A file that was not written leaves the group marked for the next download.
                    if (!filePathHelper.SavePDF(item.FileName, fileBytes, defaultFolder))
                    {
                        return;
                    }

                    var guideDB = listGuideDB.FirstOrDefault(x => x.FileName == item.FileName);
                    if (guideDB == null)
                    {
                        await App.MainDatabase.ConnectionAsync.InsertAsync(new Guide(item, group.Id));
                    }
                    else
                    {
                        await App.MainDatabase.ConnectionAsync.UpdateAsync(new Guide(item, guideDB, group.Id));
                    }
                }

                group.DownloadFile = false;
                group.NumberOfGuides = listGuides.Count;
                await App.MainDatabase.ConnectionAsync.UpdateAsync(group);
            }
            catch (Exception ex)
            {
                await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message);
            }
        }

        /// <summary>
        /// The consumable parts are replaced as a whole, one row per equipment and part.
        /// </summary>
        private async Task UpdateEquipmentParts(User user, RestHelperCore rest)
        {
            var listData = await rest.Get<List<GuideEquipmentPartServiceModel>>(Endpoints.LIST_CONSUMABLE + $"?userId={user.Id}");
            var listInsert = new List<EquipmentParts>();

            foreach (var item in listData)
            {
                if (item.Parts != null)
                {
                    foreach (var part in item.Parts)
                    {
                        listInsert.Add(new EquipmentParts(item.Equipment, part));
                    }
                }
            }

            await App.MainDatabase.ClearLocalEquipmentPartsListAsync();
            if (listInsert.Count > 0)
            {
                await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
            }
        }
    }
}
