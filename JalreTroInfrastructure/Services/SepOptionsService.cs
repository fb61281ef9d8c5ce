using Microsoft.Extensions.Options;
using JalreTro.Application.Common.Contracts.Infrastructure.SEP;
using JalreTro.Application.Common.Models.ApplicationOptions;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// The SEP options of sepsettings.json, read on each call so an edited file takes effect.
/// </summary>
public class SepOptionsService(IOptionsMonitor<SepOptions> sepOptions) : ISepOptionsService
{
    public SepOptions GetSepOptions() => sepOptions.CurrentValue;
}
