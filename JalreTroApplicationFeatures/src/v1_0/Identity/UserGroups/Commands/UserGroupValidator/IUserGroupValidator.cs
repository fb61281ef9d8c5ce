using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using System.Threading.Tasks;
using static Dapper.SqlMapper;
using Microsoft.AspNetCore.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.UserGroupValidator
{
    /// <summary>
    /// The type parameter is named AcTellaNexUserGroup and hides the entity class of that name
    /// inside this interface. Any reference type may be supplied.
    /// </summary>
    public interface IUserGroupValidator<AcTellaNexUserGroup> where AcTellaNexUserGroup : class
    {
        Task<IdentityResult> ValidateAsync(IApplicationDbContext dbContext, AcTellaNexUserGroup userGroup);
    }
}
