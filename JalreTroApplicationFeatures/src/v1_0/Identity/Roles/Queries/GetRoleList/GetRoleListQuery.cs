/*
 * Parameterless MediatR request, answered with an envelope wrapping a GetRoleListResponse.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleList
{
    /// <summary>
    /// Declares no properties, so callers send it without any filter values.
    /// </summary>
    public class GetRoleListQuery : IRequest<Envelope<GetRoleListResponse>>
    {

    }
}
