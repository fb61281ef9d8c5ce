/*
 * Lists system settings for a paged grid. The handler loads the whole table, filters it in memory
 * by search text and connection, sorts it, and maps each row with an empty barcode rule list. It
 * then pages the result and reports the filtered total beside the page.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsListHandler : IRequestHandler<GetSysSettingsListQuery, Envelope<GetSysSettingsListResponse>>
    {
        private readonly IApplicationDbContext dbContext;

        public GetSysSettingsListHandler(IApplicationDbContext dbContext) => this.dbContext = dbContext;

        public async Task<Envelope<GetSysSettingsListResponse>> Handle(GetSysSettingsListQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The entire table is materialized here, so every filter, sort and page step below
                // runs in memory.
                List<AcWelroNiaSysSettings> dbList = await dbContext.AcWelroNiaSysSettings.AsNoTracking().ToListAsync(cancellationToken);

                if (!string.IsNullOrWhiteSpace(request.SearchText))
                {
                    // This is a case-insensitive substring match on the settings ID, so "ab"
                    // matches "XAB1". Null or whitespace-only search text skips the filter.
                    dbList = dbList.Where(c => c.AcWelroNiaSysSettingID.ToUpper().Contains(request.SearchText.ToUpper())).ToList();
                }

                if (!string.IsNullOrWhiteSpace(request.ConnectionID))
                {
                    // Unlike GetSysSettingsByConnection, this comparison is exact and
                    // case-sensitive.
                    dbList = dbList.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToList();
                }

                // The SortBy extension takes the sort expression as a string. Without one, rows
                // fall back to ascending settings ID.
                dbList = !string.IsNullOrWhiteSpace(request.SortBy)
                    ? dbList.SortBy(request.SortBy).ToList()
                    : dbList.OrderBy(u => u.AcWelroNiaSysSettingID).ToList();

                // List items always get an empty barcode rule list, because rules are loaded only
                // by the single-connection query.
                var sysSettingsItems = dbList.Select(x => GetSysSettingsResponse.MapFromEntity(x, new List<AcWelroNiaSysBarcodeScanRule>())).ToList();

                PagedList<GetSysSettingsResponse> pagedList = await sysSettingsItems.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

                // TotalSysSettings counts rows after filtering but before paging. With 23 matches
                // and RowsPerPage 10, it reports 23, while SysSettingsList holds only the page
                // that ToPagedListAsync selects.
                GetSysSettingsListResponse response = new()
                {
                    TotalSysSettings = dbList.Count,
                    SysSettingsList = pagedList
                };

                return Envelope<GetSysSettingsListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetSysSettingsListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// SearchText, SortBy, PageNumber and RowsPerPage used by the handler come from
    /// FilterableQuery.
    /// </summary>
    public class GetSysSettingsListQuery : FilterableQuery, IRequest<Envelope<GetSysSettingsListResponse>>
    {       
        public string? ConnectionID { get; set; }
    }

    public class GetSysSettingsListResponse
    {        
        public PagedList<GetSysSettingsResponse>? SysSettingsList { get; set; }
        public int TotalSysSettings { get; set; } = 0;
    }
}
