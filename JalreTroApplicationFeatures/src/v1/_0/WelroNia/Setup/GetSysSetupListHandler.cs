/*
 * Lists connections for paging. All rows are loaded into memory sorted by GalsaroName. They are
 * then filtered by search text and status, re-sorted, mapped to GetSysSetupResponse with no child
 * data, and paged. The total count comes from the filtered list before paging.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupListHandler : IRequestHandler<GetSysSetupListQuery, Envelope<GetSysSetupListResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetSysSetupListHandler(IApplicationDbContext dbContext) => _dbContext = dbContext;

        public async Task<Envelope<GetSysSetupListResponse>> Handle(GetSysSetupListQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var dbList = await _dbContext.AcWelroNiaConnections.AsNoTracking()
                    .OrderBy(x => x.GalsaroName).ToListAsync(cancellationToken);

                if (!string.IsNullOrWhiteSpace(request.SearchText))
                {
                    // The list is already in memory, so this Contains is ordinal and
                    // case-sensitive. A null GalsaroName would throw here and surface as
                    // ServerError.
                    dbList = dbList.Where(c => c.GalsaroName.Contains(request.SearchText)).ToList();
                }

                if (request.Status != 0)
                {
                    // Status 1 keeps enabled rows, and any other nonzero value keeps disabled
                    // ones; for example, Status 2 or 7 both give Enabled == false.
                    dbList = dbList.Where(u => u.Enabled == (request.Status == 1)).ToList();
                }

                // A non-blank SortBy is passed to the SortBy extension; otherwise the name
                // ordering is reapplied.
                dbList = !string.IsNullOrWhiteSpace(request.SortBy) ?
                    dbList.SortBy(request.SortBy).ToList() : dbList.OrderBy(u => u.GalsaroName).ToList();

                // Each entry gets empty doc-number and rule lists and a fresh settings entity
                // carrying only its connection ID, so stored settings are not read for the list.
                var mappedList = dbList
                    .Select(db => GetSysSetupResponse.MapFromEntity(db, 
                    new(), 
                    new(), 
                    new() { AcWelroNiaConnectionID = db.AcWelroNiaConnectionID }))
                    .ToList();

                var pagedList = await mappedList.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

                // The count is taken after filtering but before paging, so it can exceed the
                // number of rows on the current page.
                var response = new GetSysSetupListResponse
                {
                    TotalDBConnections = dbList.Count,
                    DbConnectionList = pagedList,
                };

                return Envelope<GetSysSetupListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetSysSetupListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
