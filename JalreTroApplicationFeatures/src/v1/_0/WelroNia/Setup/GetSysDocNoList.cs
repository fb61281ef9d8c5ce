/*
 * Lists numbering series with optional search, connection, location and default-flag filters, then
 * sorts and pages them. The handler loads every row, narrows the list one filter at a time, sorts
 * it, maps each row through the same MapFromEntity used by the single lookup, and only then pages.
 * The count is taken before paging, so it covers all filtered rows and not just one page.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysDocNoListHandler : IRequestHandler<GetSysDocNoListQuery, Envelope<GetSysDocNoListResponse>>
    {
        private readonly IApplicationDbContext dbContext;
        public GetSysDocNoListHandler(IApplicationDbContext dbContext) => this.dbContext = dbContext;

        public async Task<Envelope<GetSysDocNoListResponse>> Handle(GetSysDocNoListQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // Loads the whole table untracked, so every filter, sort and page below runs in
                // memory and the cost grows with the table.
                List<AcWelroNiaSysDocNo> dbList = await dbContext.AcWelroNiaSysDocNo.AsNoTracking().ToListAsync(cancellationToken);

                // A null, empty or whitespace-only search skips text matching entirely, so every
                // row stays.
                if (!string.IsNullOrWhiteSpace(request.SearchText))
                {
                    // Prefix and suffix match case-insensitively, while LastNumber matches on its
                    // decimal text, so searching "12" finds 120 and 312.
                    dbList = dbList.Where(c => c.Prefix.ToUpper().Contains(request.SearchText.ToUpper()) || c.LastNumber.ToString().Contains(request.SearchText) || c.Suffix.ToUpper().Contains(request.SearchText.ToUpper())).ToList();
                }

                // Connection and location compare exactly, with no case folding. A blank value
                // skips its filter and does not match rows with empty IDs.
                if (!string.IsNullOrWhiteSpace(request.ConnectionID))
                {
                    dbList = dbList.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToList();
                }                

                if (!string.IsNullOrWhiteSpace(request.LocationID))
                {
                    dbList = dbList.Where(c => c.AcLocationID == request.LocationID).ToList();
                }

                // IsDefault has three states: 1 keeps only defaults, 2 keeps only non-defaults,
                // and any other value (including the 0 default) keeps both.
                if (request.IsDefault == 1) dbList = dbList.Where(c => c.IsDefault).ToList();
                else if (request.IsDefault == 2) dbList = dbList.Where(c => !c.IsDefault).ToList();

                // With no SortBy, rows are ordered by company and then by document type.
                dbList = !string.IsNullOrWhiteSpace(request.SortBy)
                    ? dbList.SortBy(request.SortBy).ToList()
                    : dbList.OrderBy(u => u.AcDYMCompanyID).ThenBy(d => d.DocType).ToList();

                // Mapping runs on the whole sorted list, not just the page that is returned.
                List<GetSysDocNoResponse> mappedList = dbList
                    .Select(GetSysDocNoResponse.MapFromEntity)
                    .ToList();

                // Paging comes after sorting, so page boundaries follow the chosen order.
                PagedList<GetSysDocNoResponse> pagedList = await mappedList.ToPagedListAsync(request.PageNumber, request.RowsPerPage); ;

                // TotalSysDocNo counts the filtered rows before paging. For example, 45 matches
                // shown 10 rows per page still report 45.
                GetSysDocNoListResponse response = new()
                {
                    TotalSysDocNo = dbList.Count,
                    SysDocNoList = pagedList
                };

                return Envelope<GetSysDocNoListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetSysDocNoListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// SearchText, SortBy, PageNumber and RowsPerPage come from FilterableQuery, and the handler
    /// reads all four.
    /// </summary>
    public class GetSysDocNoListQuery : FilterableQuery, IRequest<Envelope<GetSysDocNoListResponse>>
    {        
        public string? ConnectionID { get; set; }
        public string? LocationID { get; set; }
        public int IsDefault { get; set; } = 0;
    }

    public class GetSysDocNoListResponse
    {        
        /// <summary>
        /// Holds only the requested page, while TotalSysDocNo gives the full filtered count for
        /// page navigation.
        /// </summary>
        public PagedList<GetSysDocNoResponse>? SysDocNoList { get; set; }
        public int TotalSysDocNo { get; set; } = 0;
    }
}
