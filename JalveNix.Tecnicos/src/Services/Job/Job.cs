/*
 * Background jobs run through Shiny's IJob interface: file cleanup, guide and status refresh,
 * location reporting, and several sync passes for service orders, parts and RAT data. Most jobs
 * first read the last stored user credentials and do nothing when none exist, so they stay idle
 * until someone has logged in. FilesJob, LocationJob, SyncOS and SyncRat use a static IsRunning
 * flag, so a second run of the same job type is skipped while one is in progress. Every job
 * receives an INotificationManager through its constructor.
 */
using Shiny.Jobs;
using Shiny.Notifications;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Services.Job
{
    public class FilesJob : IJob
    {
        readonly INotificationManager notificationManager;
        /// <summary>
        /// Static, so it is shared by all FilesJob instances the scheduler creates, not kept per
        /// object.
        /// </summary>
        private static bool IsRunning = false;

        public FilesJob(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            if (!IsRunning)
            {
                IsRunning = true;

                var service = new RatServices();
                service.RemoveOldPhotos();

                // The one-second wait keeps IsRunning set a little longer, so a run starting right
                // after this one is still skipped.
                await Task.Delay(1000);
                IsRunning = false;
            }
        }
    }

    public class GuideJob : IJob
    {
        readonly INotificationManager notificationManager;

        public GuideJob(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            var guideSvc = new GuideService();
            var osSvc = new ServiceOrdersService();
            var partOrderSvc = new PartOrdersService();

            // Services are built before the user check, but no work is done without stored
            // credentials.
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            if (user != null)
            {
                // Guides are updated first, then service-order and part-order info, one after
                // another.
                await guideSvc.UpdateGuides(cancelToken);
                await osSvc.UpdateInfoServiceOrders();
                await partOrderSvc.UpdateInfoPartOrders();
            }
        }
    }

    public class LocationJob : IJob
    {
        readonly INotificationManager notificationManager;
        private static bool IsRunning = false;

        public LocationJob(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            // Credentials are read on every run, even when IsRunning then makes the run skip.
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();

            if(!IsRunning && user != null)
            {
                IsRunning = true;
                var svc = new UserServices();
                // DataInfo posts the last device location and device ID for the stored user; its
                // returned message is not used here.
                await svc.DataInfo();
                IsRunning = false;
            }
        }
    }

    public class SyncJob : IJob
    {
        readonly INotificationManager notificationManager;
        private static bool IsRunning = false;

        public SyncJob(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            //Syncronize respond and attendant
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            if (user != null)
            {
                var osSvc = new ServiceOrdersService();
                var partSvc = new PartOrdersService();

                // The steps run strictly in sequence: the API call labeled Init job,
                // CheckPendentOSs and CheckPendentParts, clearing old local orders, the RAT sync,
                // then status refresh for orders and parts.
                await osSvc.BackgroundExecuteAPI(cancelToken, "Init job");
                await BackgroundService.CheckPendentOSs();
                await BackgroundService.CheckPendentParts();
                await osSvc.ClearLocalOSOldsAsync();
                await osSvc.BackgroundSync(cancelToken); //RAT
                await osSvc.LoadUpdateStatus(cancelToken);
                await partSvc.LoadUpdateStatus(cancelToken);
            }
        }
    }

    public class SyncOS : IJob
    {
        readonly INotificationManager notificationManager;
        private static bool IsRunning = false;

        public SyncOS(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            //Syncronize respond and attendant

            var user = await App.MainDatabase.GetLastUserCredentialsAsync();

            if(!IsRunning && user != null)
            {
                IsRunning = true;

                var osSvc = new ServiceOrdersService();
                var partSvc = new PartOrdersService();
                await osSvc.BackgroundExecuteAPI(cancelToken, "Init OS");
                // Service orders load before part orders, and both loaders are called with false.
                await osSvc.LoadAndUpdateServiceOrders(false); // OTs
                await partSvc.LoadAndUpdatePartOrders(false); // DANFE


                IsRunning = false;
            }
           
        }
    }

    public class SyncRat : IJob
    {
        readonly INotificationManager notificationManager;
        private static bool IsRunning = false;

        public SyncRat(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            //Syncronize respond and attendant
          
            if (!IsRunning)
            {
                // SyncRat checks no credentials, so its sync can start before any login.
                IsRunning = true;

                var service = new RatServices();
                await service.BackgroundSync(cancelToken); //RAT

                IsRunning = false;
            }
        }
    }
}
