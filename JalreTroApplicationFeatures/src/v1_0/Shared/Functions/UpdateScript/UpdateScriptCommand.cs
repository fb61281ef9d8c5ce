/*
 * Handles a MediatR command that picks ERP connection records from AcGalsaroConfigurations and
 * hands them, with the chosen RunScriptOption, to TellaNexUpdateService.RunScript. It turns the
 * returned list of failures into the response. A null list becomes a server error, an empty list
 * means every script ran, and any entries mark the run as failed while still being returned.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.UpdateScript
{
    /// <summary>
    /// Runs the upgrade scripts of this build on the listed ERP databases (all of them when none
    /// is listed) and, unless GalsaroOnly is chosen, on the main database.
    /// </summary>
    public class UpdateScriptCommand : IRequest<Envelope<UpdateScriptResponse>>
    {
        /// <summary>
        /// Defaults to ERPWithGalsaro when the caller sets no option.
        /// </summary>
        public RunScriptOption Option { get; set; } = RunScriptOption.ERPWithGalsaro;
        public List<Guid> GalsaroConfigIDs { get; set; } = new List<Guid>();

        public class UpdateScriptCommandHandler : IRequestHandler<UpdateScriptCommand, Envelope<UpdateScriptResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IConfiguration _configuration;
            private readonly ExceptionLogService _exceptionLogService;

            public UpdateScriptCommandHandler(IApplicationDbContext dbContext, IConfiguration configuration, ExceptionLogService exceptionLogService)
            {
                _dbContext = dbContext;
                _configuration = configuration;
                _exceptionLogService = exceptionLogService;
            }

            public async Task<Envelope<UpdateScriptResponse>> Handle(UpdateScriptCommand request, CancellationToken cancellationToken)
            {
                // An empty ID list selects every record; otherwise only matching IDs are loaded,
                // and IDs with no record are dropped without notice.
                var galsaroConfigs = await _dbContext.AcGalsaroConfigurations
                    .Where(c => request.GalsaroConfigIDs.Count == 0 || request.GalsaroConfigIDs.Contains(c.ID))
                    .ToListAsync(cancellationToken);

                // A new update service is built per request from this handler's configuration,
                // context and exception log service.
                var failedResults = await new TellaNexUpdateService(_configuration, _dbContext, _exceptionLogService).RunScript(request.Option, galsaroConfigs);
                // Null is the only case that returns a non-Ok envelope.
                if (failedResults == null)
                    return Envelope<UpdateScriptResponse>.Result.ServerError(Resource.Dialog_ErrorUpdateDatabase, false);

                // E.g. three databases with two failures give IsSuccess false, the failure message
                // and two FailedResults entries.
                return Envelope<UpdateScriptResponse>.Result.Ok(new UpdateScriptResponse
                {
                    IsSuccess = failedResults.Count == 0,
                    Message = failedResults.Count == 0 ? Resource.Dialog_ERPUpdateScriptSuccess : Resource.Dialog_UpdateScriptFailed,
                    FailedResults = failedResults
                });
            }
        }
    }

    public class UpdateScriptResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// One [database, message, time] entry per database whose script failed.
        /// </summary>
        public List<string[]> FailedResults { get; set; } = new List<string[]>();
    }
}
