/*
 * Returns every WelroNia connection, sorted by GalsaroName and mapped to
 * GetWelroNiaConnectionResponse, and optionally drops disabled ones. Any exception during the
 * query becomes a ServerError envelope with its message.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using AppResources = JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Extensions;

namespace JalreTro.Application.Features.v1._0.Shared.Functions;

public class GetWelroNiaConnectionListQuery : IRequest<Envelope<GetWelroNiaConnectionListResponse>>
{
    /// <summary>
    /// When true, only connections with Enabled set are returned; the default of false returns all
    /// of them.
    /// </summary>
    public bool ExcludeInActive { get; set; } = false;

}

public class GetWelroNiaConnectionListQueryHandler : IRequestHandler<GetWelroNiaConnectionListQuery, Envelope<GetWelroNiaConnectionListResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    public GetWelroNiaConnectionListQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetWelroNiaConnectionListResponse>> Handle(GetWelroNiaConnectionListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Sorting by GalsaroName happens in the database. Mapping runs in the final
            // projection, so MapFromEntity only has to work on loaded values.
            var welroNiaConnectionDBList = await _dbContext.AcWelroNiaConnections
                .OrderBy(x => x.GalsaroName)
                .Select(x => GetWelroNiaConnectionResponse.MapFromEntity(x))
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // The filter runs in memory after all rows are loaded, and Where keeps the database
            // order, so the result stays sorted by name.
            if (request.ExcludeInActive)
                welroNiaConnectionDBList = welroNiaConnectionDBList.Where(x => x.Enabled).ToList();


            var response = new GetWelroNiaConnectionListResponse() { WelroNiaConnectionList = new List<GetWelroNiaConnectionResponse>() };

            // Replaces the empty list created just above; ToListAsync returns a list even for no
            // rows, so the response never holds null here.
            response.WelroNiaConnectionList = welroNiaConnectionDBList;

            return Envelope<GetWelroNiaConnectionListResponse>.Result.Ok(response);
        }
        catch (Exception err)
        {
            return Envelope<GetWelroNiaConnectionListResponse>.Result.ServerError(err.Message, false);
        }
    }
}
