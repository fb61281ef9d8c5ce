/*
 * Declares loading recurring Hangfire jobs from configuration, adding or updating one, and
 * removing one by id.
 */
using Hangfire.Common;
using System.Text.Json;
using JalreTro.WebAPI.Models;
using Hangfire;

public interface IRecurringJobService
{
    Task LoadAndUpdateJobsFromConfigAsync();
    void AddOrUpdateJob(HangfireJobConfig jobConfig, RecurringJobOptions options);
    void RemoveJob(string jobId);
}
