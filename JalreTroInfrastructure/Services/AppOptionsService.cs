/*
 * Reads the application's option classes from configuration, one getter per class, all through a
 * shared generic binder.
 */
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Models.ApplicationOptions;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Each options class is bound from the configuration section of its own name.
/// </summary>
public class AppOptionsService(IConfiguration configuration) : IAppOptionsService
{
    public AppUserOptions GetAppUserOptions() => Get<AppUserOptions>();

    public AppPasswordOptions GetAppPasswordOptions() => Get<AppPasswordOptions>();

    public AppLockoutOptions GetAppLockoutOptions() => Get<AppLockoutOptions>();

    public AppSignInOptions GetAppSignInOptions() => Get<AppSignInOptions>();

    public AppTokenOptions GetAppTokenOptions() => Get<AppTokenOptions>();

    public AppFileStorageOptions GetAppFileStorageOptions() => Get<AppFileStorageOptions>();

    /// <summary>
    /// The section key is the type's simple name, so AppTokenOptions binds from the
    /// "AppTokenOptions" section. When the section is missing, Get returns null and a
    /// default-constructed instance is returned instead.
    /// </summary>
    private T Get<T>() where T : new() => configuration.GetSection(typeof(T).Name).Get<T>() ?? new T();
}
