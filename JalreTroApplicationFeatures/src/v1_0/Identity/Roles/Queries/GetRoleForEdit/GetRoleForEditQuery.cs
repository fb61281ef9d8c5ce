/*
 * Handles a MediatR query that loads one role by Id and returns its stored fields, audit data
 * included, for editing. The handler rejects a blank Id, returns NotFound for an unknown role, and
 * otherwise copies the entity through GetRoleForEditResponse.MapFromEntity.
 */
using MediatR;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleForEdit
{
    /// <summary>
    /// One role's own fields for the edit screen. Its permissions come from GetRolePermissions.
    /// </summary>
    public class GetRoleForEditQuery : IRequest<Envelope<GetRoleForEditResponse>>
    {
        public string Id { get; set; }

        public class GetRoleForEditQueryHandler : IRequestHandler<GetRoleForEditQuery, Envelope<GetRoleForEditResponse>>
        {
            private readonly ApplicationRoleManager _roleManager;

            public GetRoleForEditQueryHandler(ApplicationRoleManager roleManager)
            {
                _roleManager = roleManager;
            }

            public async Task<Envelope<GetRoleForEditResponse>> Handle(GetRoleForEditQuery request, CancellationToken cancellationToken)
            {
                // A whitespace-only Id is rejected before any lookup.
                if (string.IsNullOrWhiteSpace(request.Id))
                    return Envelope<GetRoleForEditResponse>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);

                var role = await _roleManager.FindByIdAsync(request.Id);
                if (role == null)
                    return Envelope<GetRoleForEditResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

                // IsStatic is returned as stored, so the caller can see a role that the update and
                // delete handlers refuse.
                return Envelope<GetRoleForEditResponse>.Result.Ok(GetRoleForEditResponse.MapFromEntity(role));
            }
        }
    }

    /// <summary>
    /// Inherits the audit properties from AuditableDto, which MapFromEntity fills alongside the
    /// role's own fields.
    /// </summary>
    public class GetRoleForEditResponse : AuditableDto
    {
        public string Id { get; set; }
        public string? Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsStatic { get; set; }
        /// <summary>
        /// Passed through as stored; nothing in this query checks or changes it.
        /// </summary>
        public string? ConcurrencyStamp { get; set; }

        /// <summary>
        /// A straight field copy from the loaded role, with no further lookups or formatting.
        /// </summary>
        public static GetRoleForEditResponse MapFromEntity(ApplicationRole role)
        {
            return new GetRoleForEditResponse
            {
                Id = role.Id,
                Name = role.Name,
                IsDefault = role.IsDefault,
                IsStatic = role.IsStatic,
                ConcurrencyStamp = role.ConcurrencyStamp,
                CreatedOn = role.CreatedOn,
                CreatedBy = role.CreatedBy,
                ModifiedOn = role.ModifiedOn,
                ModifiedBy = role.ModifiedBy
            };
        }
    }
}
