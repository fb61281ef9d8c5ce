/*
 * Loads permissions on demand by passing the whole query to
 * IPermissionService.GetPermissionsOnDemand. The handler adds no checks of its own and returns the
 * service's task without awaiting it.
 */
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using MediatR;

namespace JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions
{
    /// <summary>
    /// Id names the permission whose branch is loaded; null loads the root permissions.
    /// </summary>
    public class GetPermissionsQuery : IRequest<Envelope<GetPermissionsResponse>>
    {
        public Guid? Id { get; set; }

        public class GetPermissionsQueryHandler : IRequestHandler<GetPermissionsQuery, Envelope<GetPermissionsResponse>>
        {
            private readonly IPermissionService _permissionService;

            public GetPermissionsQueryHandler(IPermissionService permissionService)
            {
                _permissionService = permissionService;
            }

            /// <summary>
            /// The method is not async, so the service's task, with its result or its exception,
            /// reaches MediatR as it is.
            /// </summary>
            public Task<Envelope<GetPermissionsResponse>> Handle(GetPermissionsQuery request, CancellationToken cancellationToken)
            {
                return _permissionService.GetPermissionsOnDemand(request);
            }
        }
    }
}
