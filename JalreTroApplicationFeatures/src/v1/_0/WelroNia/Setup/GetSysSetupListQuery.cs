/*
 * Paged list request for connections; Status adds an enabled-state filter on top of the inherited
 * search and paging fields.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupListQuery : FilterableQuery, IRequest<Envelope<GetSysSetupListResponse>>
    {
        /// <summary>
        /// The handler treats every nonzero value except 1 as Disabled.
        /// </summary>
        public int Status { get; set; } = 0; // 0: All, 1: Enabled, 2: Disabled
    }
}
