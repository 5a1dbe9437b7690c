// Stands in for Shiny's ShinyStartup, ShinyHost and the RegisterJob extension: the container that the
// app's startup fills and that ShinyHost.Resolve reads.
using System;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Jobs;
using Shiny.Notifications;

namespace Shiny
{
    public abstract class ShinyStartup
    {
        public abstract void ConfigureServices(IServiceCollection services);
    }

    public static class ShinyHost
    {
        static IServiceProvider container;

        /// <summary>
        /// Builds the container: the job manager and the notification manager, then whatever the
        /// startup registers.
        /// </summary>
        public static void Init(ShinyStartup startup)
        {
            var services = new ServiceCollection();
            services.AddSingleton<IJobManager, JobManager>();
            services.AddSingleton<INotificationManager, NotificationManager>();
            startup.ConfigureServices(services);
            container = services.BuildServiceProvider();
        }

        public static T Resolve<T>()
        {
            if (container == null)
            {
                throw new InvalidOperationException("ShinyHost has not been initialized: call ShinyHost.Init with a startup first.");
            }
            return container.GetService<T>();
        }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Makes the job known to the job manager under its identifier.
        /// </summary>
        public static void RegisterJob(this IServiceCollection services, JobInfo jobInfo)
        {
            services.AddSingleton(jobInfo);
        }
    }
}
