/*
 * Empty MediatR request with no parameters, answered by an envelope holding a navigation menu
 * response.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetNavMenu
{
    public class GetNavMenuCommand : IRequest<Envelope<GetNavMenuResponse>>
    {
        public GetNavMenuCommand()
        {
        }
    }
}
