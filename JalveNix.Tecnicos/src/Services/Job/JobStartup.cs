using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.Jobs;

namespace JalveNix.Tecnicos.Services.Job
{
    /// <summary>
    /// Shiny startup of the app: registers the jobs of Job.cs under the identifiers the app runs
    /// them by. "SyncGuides" runs after each login, "SyncTecnicos" whenever work is queued; the
    /// others go by their class names.
    /// </summary>
    public class JobStartup : ShinyStartup
    {
        public override void ConfigureServices(IServiceCollection services)
        {
            services.RegisterJob(new JobInfo(typeof(GuideJob), "SyncGuides"));
            services.RegisterJob(new JobInfo(typeof(SyncJob), "SyncTecnicos"));
            services.RegisterJob(new JobInfo(typeof(FilesJob), nameof(FilesJob)));
            services.RegisterJob(new JobInfo(typeof(LocationJob), nameof(LocationJob)));
            services.RegisterJob(new JobInfo(typeof(SyncOS), nameof(SyncOS)));
            services.RegisterJob(new JobInfo(typeof(SyncRat), nameof(SyncRat)));
        }
    }
}
