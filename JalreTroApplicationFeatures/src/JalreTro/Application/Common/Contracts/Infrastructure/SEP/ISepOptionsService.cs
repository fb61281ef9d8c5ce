/*
 * Contract for obtaining the SepOptions settings object through one parameterless getter.
 */
using JalreTro.Application.Common.Models.ApplicationOptions;
using JalreTro.Application.Common.Models.ApplicationMailSenderOptions;

namespace JalreTro.Application.Common.Contracts.Infrastructure.SEP;

public interface ISepOptionsService
{
    SepOptions GetSepOptions();
}
