using System.Threading.Tasks;
using Android.Content;
using JalveNix.Tecnicos.Services.Job;
using Shiny;
using Shiny.Jobs;

namespace JalveNix.Tecnicos.Droid.Workers
{
    /// <summary>
    /// Receives the repeating alarm that MainActivity.SetAlarmForBackgroundServicesLooper arms every
    /// 5 minutes and runs the periodic jobs through Shiny's job manager, one after the other, off
    /// the main thread so the broadcast returns at once.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class AlarmReceiverLooper : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "[JobWorker]", "AlarmReceiverLooper");
            var jobManager = ShinyHost.Resolve<IJobManager>();
            Task.Run(async () =>
            {
                await jobManager.Run("SyncTecnicos");
                await jobManager.Run(nameof(SyncOS));
                await jobManager.Run(nameof(SyncRat));
                await jobManager.Run(nameof(LocationJob));
                await jobManager.Run(nameof(FilesJob));
            });
        }
    }
}
