/*
 * Holds one page of mapped connections plus TotalDBConnections, the filtered count before paging.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupListResponse
    {
        public PagedList<GetSysSetupResponse> DbConnectionList { get; set; }
        public int TotalDBConnections { get; set; } = 0;
    }
}
