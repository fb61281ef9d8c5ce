/*
 * Loads one user's app login logs, newest first, and returns one page of them in an Envelope.
 * Matching on user ID and app type ignores case by upper-casing both sides. All matching rows are
 * read with no change tracking before paging, so page selection runs over the whole filtered list
 * in memory.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Queries;

public class GetUserAppLoginLogsQueryHandler : IRequestHandler<GetUserAppLoginLogsQuery, Envelope<GetUserAppLoginLogsResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    
    public GetUserAppLoginLogsQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetUserAppLoginLogsResponse>> Handle(GetUserAppLoginLogsQuery request, CancellationToken cancellationToken)
    {
        IQueryable<SysAppLoginLog> query = _dbContext.SysAppLoginLogs.Where(m => m.ERPUserID.ToUpper() == request.UserID.ToUpper());

        // "All" acts as a wildcard. For example, AppType "ALL" or "" keeps every app type, while
        // "web" keeps rows whose AppType upper-cases to "WEB".
        if (!string.IsNullOrWhiteSpace(request.AppType) && request.AppType.ToLower() != "All".ToLower())
            query = query.Where(x => x.AppType.ToUpper() == request.AppType.ToUpper());
        
        // Ordering comes before materialising, so each page reflects CreatedOn descending order
        // across all of the user's matching logs.
        List<SysAppLoginLog> loginLogsQuery = await query
            .AsNoTracking()
            .OrderByDescending(x => x.CreatedOn)
            .ToListAsync();

        PagedList<SysAppLoginLog> pagedLoginLogItems =
            await loginLogsQuery.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

        GetUserAppLoginLogsResponse response = new()
        {
            AppLoginLogs = pagedLoginLogItems
        };
        
        return Envelope<GetUserAppLoginLogsResponse>.Result.Ok(response);
    }
}
