/*
 * A hosted service that watches hangfirejobs.json in the current directory. When the file is
 * written, it reloads the recurring jobs through a freshly scoped IRecurringJobService. The
 * watcher is created in StartAsync and disposed in StopAsync or Dispose.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace JalreTro.WebAPI.Services
{
    public class JobConfigurationWatcher : IHostedService, IDisposable
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<JobConfigurationWatcher> _logger;
        /// <summary>
        /// Stays null until StartAsync runs, which is why both disposal paths check for null.
        /// </summary>
        private FileSystemWatcher _fileWatcher;

        public JobConfigurationWatcher(
            IServiceProvider serviceProvider,
            ILogger<JobConfigurationWatcher> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Only last-write changes to this exact file name raise events. Creating or renaming
            // the file is not watched.
            _fileWatcher = new FileSystemWatcher(".", "hangfirejobs.json")
            {
                NotifyFilter = NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            _fileWatcher.Changed += OnConfigFileChanged;

            return Task.CompletedTask;
        }

        /// <summary>
        /// An async void event handler, so the watcher does not wait for the reload to finish.
        /// </summary>
        private async void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            _logger.LogInformation("Job configuration file changed, reloading jobs...");

            // Wait a bit to ensure file is fully written
            await Task.Delay(1000);

            // A new scope is created on each change so the service is resolved with its own scoped
            // dependencies. The scope is disposed once the reload finishes.
            using var scope = _serviceProvider.CreateScope();
            var recurringJobService = scope.ServiceProvider.GetRequiredService<IRecurringJobService>();

            try
            {
                await recurringJobService.LoadAndUpdateJobsFromConfigAsync();
            }
            catch (Exception ex)
            {
                // Reload errors are logged and not rethrown, so a bad file does not stop the
                // watcher.
                _logger.LogError(ex, "Error reloading job configuration");
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _fileWatcher?.Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _fileWatcher?.Dispose();
        }
    }
}
