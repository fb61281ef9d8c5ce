/*
 * Deletes a user account through the identity user manager, then removes the database rows that
 * link that user to Galsaro users. The user is looked up by Id. A missing user returns not found,
 * and a static user returns a server error. Link cleanup runs only after the identity deletion
 * succeeds, and any exception it throws is caught. The envelope reports only the outcome of the
 * identity deletion.
 */
using System.Net;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using Resource = JalreTro.AppResources.Resource;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Commands.DeleteUser;

/// <summary>
/// The MediatR request carries the Id of the account to delete, and the nested handler answers it
/// with a string envelope.
/// </summary>
public class DeleteUserCommand : IRequest<Envelope<string>>
{
    public string Id { get; set; }

    public class DeleteUserCommandHandler : IRequestHandler<DeleteUserCommand, Envelope<string>>
    {
        private readonly ApplicationUserManager _userManager;
        private readonly IApplicationDbContext _dbContext;

        public DeleteUserCommandHandler(ApplicationUserManager userManager, IApplicationDbContext dbContext)
        {
            _userManager = userManager;
            _dbContext = dbContext;
        }

        public async Task<Envelope<string>> Handle(DeleteUserCommand request, CancellationToken cancellationToken)
        {
            var user = await _userManager.FindByIdAsync(request.Id);
            if (user is null)
                return Envelope<string>.Result
                    .NotFound(Resource.ValidationError_UnableToLoadUser);
            if (user.IsStatic)
                return Envelope<string>.Result.ServerError(Resource.ValidationError_UnableToDeleteStaticUser);
            var identityResult = await _userManager.DeleteAsync(user);
            if (identityResult.Succeeded)
            {
                try
                {
                    // Both sides are lower-cased, so "ABC" matches "abc". SaveChangesAsync runs
                    // only when at least one linked row was found.
                    var linkedGalsaroUserList = await _dbContext.AcGalsaroUsers.Where(x => x.AcERPUserID.ToLower() == request.Id.ToLower()).ToListAsync();
                    if (linkedGalsaroUserList.Any())
                    {
                        _dbContext.AcGalsaroUsers.RemoveRange(linkedGalsaroUserList);
                        await _dbContext.SaveChangesAsync();
                    }
                }
                catch (Exception)
                {
                }
            }

            // On failure, the identity errors are converted and returned with status 500. On
            // success, the resource success message is returned.
            return !identityResult.Succeeded
                ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(),
                    HttpStatusCode.InternalServerError)
                : Envelope<string>.Result.Ok(Resource.General_UserHasBeenDeletedSuccessfully);
        }
    }
}
