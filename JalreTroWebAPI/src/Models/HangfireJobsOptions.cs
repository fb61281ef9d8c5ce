/*
 * Shape of the "HangfireJobs" settings: one time zone id shared by all jobs, plus a list of job
 * entries.
 */
namespace JalreTro.WebAPI.Models;

public class HangfireJobsOptions
{
    public const string Section = "HangfireJobs";

    public string TimeZone { get; set; } = "Singapore Standard Time";

    public List<HangfireJobConfig> Jobs { get; set; } = new();
}

public class HangfireJobConfig
{
    public string JobId { get; set; }

    public string JobName { get; set; }

    public string CronExpression { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Defaults to true, so an entry that leaves out Enabled gets scheduled.
    /// </summary>
    public bool Enabled { get; set; } = true;
}
