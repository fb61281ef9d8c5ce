/*
 * Reads the token settings for editing, wrapped in an Envelope that can carry errors instead.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetTokenSettings;

namespace JalreTro.Application.Common.Contracts.Application;

public interface IAppSettingsService
{
    Task<Envelope<GetTokenSettingsForEditResponse>> GetTokenSettings();
}
