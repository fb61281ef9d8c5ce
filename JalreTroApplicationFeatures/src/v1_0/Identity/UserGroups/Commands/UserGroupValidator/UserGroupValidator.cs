/*
 * Checks a user group and reports any problems as an IdentityResult, with messages from ASP.NET
 * Core Identity's error describer. ValidateAsync hands off to ValidateUserGroupName, which reads
 * the group's stored description from the database context. It flags the description when it is
 * blank, or when another group already uses it.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using System.Security.Claims;
using IdentityError = Microsoft.AspNetCore.Identity.IdentityError;


namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.UserGroupValidator
{ 

    public class UserGroupValidator<AcTellaNexUserGroup> : IUserGroupValidator<AcTellaNexUserGroup> where AcTellaNexUserGroup : class 
    {
     

        public UserGroupValidator(IdentityErrorDescriber? errors = null)
        {
            // A caller may omit the describer; the default one supplies the standard Identity
            // messages.
            Describer = errors ?? new IdentityErrorDescriber();
          

        }

        private IdentityErrorDescriber Describer { get; set; }

 
        public virtual async Task<IdentityResult> ValidateAsync(IApplicationDbContext dbContext, AcTellaNexUserGroup userGroup)
        {

            var errors = await ValidateUserGroupName(dbContext, userGroup).ConfigureAwait(false);

            // A null list means no errors were found, so the null-conditional test falls through
            // to Success.
            if (errors?.Count > 0)
            {
                return IdentityResult.Failed(errors.ToArray());
            }
            return IdentityResult.Success;
        }

        private async Task<List<IdentityError>?> ValidateUserGroupName(IApplicationDbContext dbContext, AcTellaNexUserGroup userGroup)
        {
            List<IdentityError>? errors = null;
            // The description is read from the stored row matching userGroup, not from the object
            // passed in; if no row matches it comes back null and fails the blank check below.
            var roleName = await dbContext.AcTellaNexUserGroup.Where(x => x == userGroup).Select(x => x.AcTellaNexUserGroupDesc).FirstOrDefaultAsync();
           
            if (string.IsNullOrWhiteSpace(roleName))
            {
                errors ??= new List<IdentityError>();
                errors.Add(Describer.InvalidRoleName(roleName));
            }
            else
            {
                // Only the first group with this description is compared; its ID is checked
                // against userGroup's so that finding the group itself is not reported as a
                // duplicate.
                var owner = await dbContext.AcTellaNexUserGroup.Where(x => x.AcTellaNexUserGroupDesc == roleName).FirstOrDefaultAsync();
                if (owner != null)
                {
                    var ownerId = await dbContext.AcTellaNexUserGroup.Where(x => x == owner).Select(x => x.AcTellaNexUserGroupID).FirstOrDefaultAsync();
                    var userGroupId = await dbContext.AcTellaNexUserGroup.Where(x => x == userGroup).Select(x => x.AcTellaNexUserGroupID).FirstOrDefaultAsync();
                    if (!string.Equals(ownerId, userGroupId))
                    {
                        errors ??= new List<IdentityError>();
                        errors.Add(Describer.DuplicateRoleName(roleName));
                    }
                }
            }
            return errors;
        }
    }



    

   
}
