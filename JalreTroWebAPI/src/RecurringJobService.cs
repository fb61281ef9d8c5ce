/*
 * Turns a JSON job file into Hangfire recurring jobs and keeps them in step with it.
 * LoadAndUpdateJobsFromConfigAsync reads and parses the file, clears every recurring job in
 * Hangfire storage, then passes each enabled entry to AddOrUpdateJob. AddOrUpdateJob maps the
 * entry's id to one fixed HangfireService method and schedules it with the entry's cron
 * expression. The ids that load successfully are kept in _managedJobIds, which later loads compare
 * against to drop entries that have gone. Hangfire storage must be configured before a load runs,
 * because the clear step reads JobStorage.Current.
 */
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using JalreTro.Application.Services;
using JalreTro.WebAPI.Helpers;
using JalreTro.WebAPI.Models;
using System.Linq.Expressions;

public class RecurringJobService : IRecurringJobService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<RecurringJobService> _logger;
    private readonly string _configPath;
    /// <summary>
    /// Ids that this instance has scheduled. It lives only as long as the instance. The watcher
    /// resolves this service from a new scope on each reload, so how the service is registered
    /// decides whether the set survives between reloads.
    /// </summary>
    private readonly HashSet<string> _managedJobIds = new();

    public RecurringJobService(
        IServiceProvider serviceProvider,
        ILogger<RecurringJobService> logger,
        IConfiguration configuration)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        // This is a relative path, so it is resolved against the process's current directory. That
        // is the same directory JobConfigurationWatcher watches. The injected configuration is not
        // read.
        _configPath = "hangfirejobs.json";
    }

    /// <summary>
    /// Example: the set holds {C} and the file has A enabled and B disabled. Storage is cleared and
    /// A is scheduled, so the set becomes {A, C}. C is not in currentJobIds {A}, so it is removed,
    /// leaving {A}.
    /// </summary>
    public async Task LoadAndUpdateJobsFromConfigAsync()
    {
        try
        {
            // A missing file returns early, before the clear step, so jobs already in storage keep
            // running.
            if (!File.Exists(_configPath))
            {
                _logger.LogWarning("Job configuration file not found: {ConfigPath}", _configPath);
                return;
            }

            var jsonContent = await File.ReadAllTextAsync(_configPath);
            // Empty or "null" JSON gives a null object. Then the time zone falls back to the
            // default, and the Jobs check below returns after storage has already been cleared.
            var jobConfiguration = JsonConvert.DeserializeObject<HangfireJobsOptions>(jsonContent);

            // Set up the timezone for the recurring jobs
            var timezone = jobConfiguration?.TimeZone ?? "Singapore Standard Time";
            var options = new RecurringJobOptions
            {
                TimeZone = TimeZoneHelper.GetSelectedTimeZone(timezone)
            };

            // Clear all existing jobs first
            RemoveAllManagedJobs();

            if (jobConfiguration?.Jobs == null)
            {
                _logger.LogWarning("No recurring jobs found in configuration");
                return;
            }

            // Track all job IDs from current configuration
            var currentJobIds = jobConfiguration.Jobs
                .Where(j => j.Enabled)
                .Select(j => j.JobId)
                .ToHashSet();

            // A job that throws is skipped and the remaining jobs are still added. Ids with no
            // matching case below are still recorded as managed.
            foreach (var jobConfig in jobConfiguration.Jobs)
            {
                if (jobConfig.Enabled)
                {
                    try
                    {
                        // The id is recorded only after AddOrUpdateJob returns. An entry that
                        // throws is therefore never marked as managed.
                        AddOrUpdateJob(jobConfig, options);
                        _managedJobIds.Add(jobConfig.JobId);
                    }
                    catch (Exception)
                    {
                        // AddOrUpdateJob has already logged the error.
                    }
                }
            }

            // Remove jobs that are no longer in the configuration
            var jobsToRemove = _managedJobIds.Except(currentJobIds).ToList();
            foreach (var jobId in jobsToRemove)
            {
                RemoveJob(jobId);
                _managedJobIds.Remove(jobId);
            }

            // Handle disabled jobs
            var disabledJobs = jobConfiguration.Jobs
                .Where(j => !j.Enabled)
                .Select(j => j.JobId);

            // Removes any disabled id that is still marked as managed.
            foreach (var jobId in disabledJobs)
            {
                if (_managedJobIds.Contains(jobId))
                {
                    RemoveJob(jobId);
                    _managedJobIds.Remove(jobId);
                }
            }

            // Counts every enabled entry, including ones that failed or matched no case.
            _logger.LogInformation("Successfully loaded {JobCount} recurring jobs",
                jobConfiguration.Jobs.Count(j => j.Enabled));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading job configuration from {ConfigPath}", _configPath);
            // Rethrows after logging so the caller sees the failure. JobConfigurationWatcher
            // catches it.
            throw;
        }
    }

    /// <summary>
    /// Schedules or replaces one recurring job. Hangfire treats a repeated id as an update, so
    /// reloading the same entry replaces its schedule instead of adding a copy.
    /// </summary>
    public void AddOrUpdateJob(HangfireJobConfig jobConfig, RecurringJobOptions options)
    {
        try
        {
            // Map jobs based on the job id
            switch (jobConfig.JobId.ToLowerInvariant())
            {
                case "syncdeliveryordertogalsaro":
                    // This case registers under jobConfig.JobId as written. Every later case
                    // registers under the fixed literal shown in its call.
                    RecurringJob.AddOrUpdate<HangfireService>(
                        jobConfig.JobId,
                        service => service.SyncDeliveryOrderListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncgoodsreceiverecordtogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncGoodsReceiveRecordToGalsaRo",
                        service => service.SyncGoodsReceiveRecordToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncpurchaseordertogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncPurchaseOrderToGalsaRo",
                        service => service.SyncPurchaseOrderListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncpurchasereqtogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncPurchaseReqToGalsaRo",
                        service => service.SyncPurchaseReqListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncgoodsreturnnotetogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncGoodsReturnNoteToGalsaRo",
                        service => service.SyncGoodsReturnNoteListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncgoodsreceivenotetogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncGoodsReceiveNoteToGalsaRo",
                        service => service.SyncGoodsReceiveNoteListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncstocktransittogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncStockTransitToGalsaRo",
                        service => service.SyncStockTransitListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncstocktransfertogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncStockTransferToGalsaRo",
                        service => service.SyncStockTransferListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncstocktakecycletogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncStockTakeCycleToGalsaRo",
                        service => service.SyncStockTakeCycleListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncstocktaketogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncStockTakeToGalsaRo",
                        service => service.SyncStockTakeListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncstockadjustmenttogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncStockAdjustmentToGalsaRo",
                        service => service.SyncStockAdjustmentListToGalsaRo(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncallsettingslist":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncAllSettingsList",
                        service => service.SyncAllSettingsList(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncallstocklist":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncAllStockList",
                        service => service.SyncAllStockList(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "clearsystemlog":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "ClearSystemLog",
                        service => service.ClearSystemLog(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "syncdatatogalsaro":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "SyncDataToGalsaRo",
                        service => service.SyncDataToGalsaRoList(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "processstocktakelist":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "ProcessStockTakeList",
                        service => service.ProcessStockTakeList(),
                        jobConfig.CronExpression,
                        options);
                    break;

                case "processstocktakecyclelist":
                    RecurringJob.AddOrUpdate<HangfireService>(
                        "ProcessStockTakeCycleList",
                        service => service.ProcessStockTakeCycleList(),
                        jobConfig.CronExpression,
                        options);
                    break;

                default:
                    // Returns without throwing and without the success log. The caller then still
                    // records the id as managed.
                    _logger.LogWarning("Unknown method name: {MethodName}", jobConfig.JobName);
                    return;
            }

            _logger.LogInformation("Added/Updated recurring job: {JobId}", jobConfig.JobId);
        }
        catch (Exception ex)
        {
            // Any exception from Hangfire, such as one raised while registering the cron
            // expression, is logged with the job id and rethrown.
            _logger.LogError(ex, "Error adding/updating job: {JobId}", jobConfig.JobId);
            throw;
        }
    }

    public void RemoveJob(string jobId)
    {
        // Does nothing if no job with this id exists, so removing an unknown id does not throw.
        RecurringJob.RemoveIfExists(jobId);
        _logger.LogInformation("Removed recurring job: {JobId}", jobId);
    }

    /// <summary>
    /// Removes every recurring job that storage lists, not only the ids in _managedJobIds.
    /// </summary>
    private void RemoveAllManagedJobs()
    {
        try
        {
            // The storage connection is disposed when the method exits, including when an
            // exception is thrown.
            using var connection = JobStorage.Current.GetConnection();
            var recurringJobs = connection.GetRecurringJobs();

            var removedCount = 0;
            foreach (var job in recurringJobs)
            {
                RecurringJob.RemoveIfExists(job.Id);
                _logger.LogDebug("Removed recurring job: {JobId}", job.Id);
                removedCount++;
            }

            _logger.LogInformation("Removed all {Count} recurring jobs", removedCount);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error removing all recurring jobs");
            throw;
        }
    }

    public IReadOnlySet<string> GetManagedJobIds()
    {
        // Returns a new set, so callers cannot change the internal one.
        return _managedJobIds.ToHashSet();
    }
}
