using JalreTro.Application.Common.Models.ApplicationOptions;

namespace JalreTro.Application.Common.Contracts.Infrastructure;

/// <summary>
/// The identity, token and file storage options from configuration, used as defaults while no
/// settings row is stored.
/// </summary>
public interface IAppOptionsService
{
    AppUserOptions GetAppUserOptions();

    AppPasswordOptions GetAppPasswordOptions();

    AppLockoutOptions GetAppLockoutOptions();

    AppSignInOptions GetAppSignInOptions();

    AppTokenOptions GetAppTokenOptions();

    AppFileStorageOptions GetAppFileStorageOptions();
}
