/*
 * Factory contract with a single parameterless method that returns an IApiLogger.
 */
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Helpers.APILog
{
    public interface IApiLoggerFactory
    {
        IApiLogger CreateLogger();
    }
}
