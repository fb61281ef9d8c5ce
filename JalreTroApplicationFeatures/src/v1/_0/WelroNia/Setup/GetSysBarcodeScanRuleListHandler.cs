/*
 * Returns one page of barcode scan rules after an optional search, connection filter and sort. All
 * rule rows are first loaded untracked into memory, so each later step works on that in-memory
 * list rather than on the database query. The rows that remain are mapped to response items and
 * paged by PageNumber and RowsPerPage. The reported total counts every row that passed the
 * filters, not just the rows on the page.
 */
using MediatR;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleListHandler : IRequestHandler<GetSysBarcodeScanRuleListQuery, Envelope<GetSysBarcodeScanRuleListResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetSysBarcodeScanRuleListHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetSysBarcodeScanRuleListResponse>> Handle(GetSysBarcodeScanRuleListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var dbList = await _dbContext.AcWelroNiaSysBarcodeScanRule.AsNoTracking().ToListAsync(cancellationToken);

            if (!string.IsNullOrWhiteSpace(request.SearchText))
            {
                // This is a case-insensitive substring match on SkipString: a search of "abc"
                // keeps a rule whose SkipString is "xABCy".
                dbList = dbList.Where(c => c.SkipString.ToUpper().Contains(request.SearchText.ToUpper())).ToList();
            }

            if (!string.IsNullOrWhiteSpace(request.ConnectionID))
            {
                // The comparison is exact and case-sensitive, and it runs after the search, so a
                // rule must pass both filters.
                dbList = dbList.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToList();
            }

            // Without SortBy the list falls back to ascending order by SkipString.
            if (!string.IsNullOrWhiteSpace(request.SortBy))
                dbList = dbList.SortBy(request.SortBy).ToList();
            else
                dbList = dbList.OrderBy(u => u.SkipString).ToList();

            var barcodeRuleItems = dbList.Select(GetSysBarcodeScanRuleResponse.MapFromEntity).ToList();
            var pagedList = await barcodeRuleItems.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

            var response = new GetSysBarcodeScanRuleListResponse()
            {
                TotalSysBarcodeScanRule = dbList.Count,
                SysBarcodeScanRuleList = pagedList
            };

            return Envelope<GetSysBarcodeScanRuleListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            return Envelope<GetSysBarcodeScanRuleListResponse>.Result.ServerError(ex.Message);
        }
    }
}
