/*
 * Supplies identity, token and file-storage settings for editing. Each settings group is read from
 * the first row of its own table; when that table is empty, it is built from the configured
 * application options, mapped to the same entity type, so the response has the same shape
 * whichever source supplied it. Each method then maps the entity to its edit model and wraps it in
 * an Ok envelope. No other outcome is produced here, and exceptions from the queries propagate to
 * the caller.
 */
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetFileStorageSettings;
using JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetIdentitySettings;
using JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetTokenSettings;
using JalreTro.Domain.Entities.Settings.IdentitySettings;

namespace JalreTro.Application.Services;
public class AppSettingsService : IAppSettingsService
{
    private readonly IApplicationDbContext _dbContext;
    private readonly IAppOptionsService _appOpionsService;

    public AppSettingsService(IApplicationDbContext dbContext, IAppOptionsService appOptionsService)
    {
        _dbContext = dbContext;
        _appOpionsService = appOptionsService;
    }

    /// <summary>
    /// The four lookups are awaited one after another because a single EF Core context does not
    /// allow concurrent queries. Each group falls back to options on its own, so stored password
    /// settings can, for example, be combined with configured lockout options.
    /// </summary>
    public async Task<Envelope<GetIdentitySettingsForEditResponse>> GetIdentitySettings()
    {
        // User Settings
        var userSettings = await _dbContext.UserSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppUserOptions().MapToEntity();
        var passwordSettings = await _dbContext.PasswordSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppPasswordOptions().MapToEntity();
        var lockoutSettings = await _dbContext.LockoutSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppLockoutOptions().MapToEntity();
        var signInSettings = await _dbContext.SignInSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppSignInOptions().MapToEntity();

        GetIdentitySettingsForEditResponse response = new()
        {
            UserSettingsForEdit = UserSettingsForEdit.MapFromEntity(userSettings),
            PasswordSettingsForEdit = PasswordSettingsForEdit.MapFromEntity(passwordSettings),
            LockoutSettingsForEdit = LockoutSettingsForEdit.MapFromEntity(lockoutSettings),
            SignInSettingsForEdit = SignInSettingsForEdit.MapFromEntity(signInSettings),
        };
        return Envelope<GetIdentitySettingsForEditResponse>.Result.Ok(response);

    }

    public async Task<Envelope<GetTokenSettingsForEditResponse>> GetTokenSettings()
    {
        // FirstOrDefaultAsync is called with no ordering, so the table is treated as holding a
        // single settings row.
        var tokenSettings = await _dbContext.TokenSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppTokenOptions().MapToEntity();
        var response = GetTokenSettingsForEditResponse.MapFromEntity(tokenSettings);

        return Envelope<GetTokenSettingsForEditResponse>.Result.Ok(response);
    }

    public async Task<Envelope<GetFileStorageSettingsForEditResponse>> GetFileStorageSettings()
    {
        // For example, when the FileStorageSettings table is empty, the file-storage options from
        // configuration become the returned values.
        var fileStorageSettings = await _dbContext.FileStorageSettings.FirstOrDefaultAsync() ?? _appOpionsService.GetAppFileStorageOptions().MapToEntity();
        var response = GetFileStorageSettingsForEditResponse.MapFromEntity(fileStorageSettings);

        return Envelope<GetFileStorageSettingsForEditResponse>.Result.Ok(response);
    }
}
