/*
 * A RoleManager for ApplicationRole that adds no members: the constructor passes the store,
 * validators, normalizer, error describer and logger straight to the base, so role handling is the
 * ASP.NET Core Identity default.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Common.Managers;

public class ApplicationRoleManager : RoleManager<ApplicationRole>
{
    public ApplicationRoleManager(IRoleStore<ApplicationRole> store,
                                  IEnumerable<IRoleValidator<ApplicationRole>> roleValidators,
                                  ILookupNormalizer keyNormalizer,
                                  IdentityErrorDescriber errors,
                                  ILogger<RoleManager<ApplicationRole>> logger)
        : base(store, roleValidators, keyNormalizer, errors, logger)
    {
    }
}
