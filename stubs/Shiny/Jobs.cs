// Stands in for Shiny.Jobs: IJob, JobInfo and the job manager that runs a registered job on demand.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny.Jobs
{
    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public class JobInfo
    {
        public JobInfo(Type jobType, string identifier)
        {
            Type = jobType;
            Identifier = identifier;
        }

        public Type Type { get; }

        public string Identifier { get; }
    }

    public interface IJobManager
    {
        Task Run(string jobIdentifier, CancellationToken cancelToken = default);
    }

    /// <summary>
    /// As in the package, a run that fails (an unknown identifier included) is logged and not
    /// thrown to the caller.
    /// </summary>
    class JobManager : IJobManager
    {
        readonly IServiceProvider services;
        readonly IEnumerable<JobInfo> jobs;

        public JobManager(IServiceProvider services, IEnumerable<JobInfo> jobs)
        {
            this.services = services;
            this.jobs = jobs;
        }

        public async Task Run(string jobIdentifier, CancellationToken cancelToken = default)
        {
            try
            {
                var jobInfo = jobs.FirstOrDefault(j => j.Identifier == jobIdentifier);
                if (jobInfo == null)
                {
                    throw new ArgumentException("No job found named " + jobIdentifier);
                }

                // A new instance of the job for each run, its constructor fed from the container.
                var job = (IJob)ActivatorUtilities.GetServiceOrCreateInstance(services, jobInfo.Type);
                Log($"[Shiny] job {jobIdentifier} started");
                await job.Run(jobInfo, cancelToken);
                Log($"[Shiny] job {jobIdentifier} finished");
            }
            catch (Exception ex)
            {
                Log($"[Shiny] error running job {jobIdentifier}: {ex}");
            }
        }

        static void Log(string line)
        {
            Console.WriteLine(line);
            Debug.WriteLine(line);
        }
    }
}
