/*
 * Updates a user's profile, attachments and Galsaro user links in one request, and validates the
 * request first. The handler loads the user with claims, attachments and roles. It checks the
 * concurrency stamp, copies the request onto the entity, and then diffs the requested Galsaro
 * links against the stored ones. If any new link's Galsaro user and configuration pair is already
 * in the table, it returns an error before any save call runs. Otherwise it stages link removals
 * and additions, may send an activation email, and ensures a verification code exists. Staged
 * links are saved only after the identity update succeeds.
 */
using MediatR;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities;
using JalreTro.Application.Common.Helpers;
using System.Net;
using FluentValidation;
using Resource = JalreTro.AppResources.Resource;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Commands.UpdateUser;

public class UpdateUserCommand : IRequest<Envelope<string>>
{
    public string Id { get; set; }
    public string? Email { get; set; }
    public string? Password { get; set; }
    public string? ConfirmPassword { get; set; }
    public bool SetRandomPassword { get; set; }
    public string? AvatarUri { get; set; }
    public bool IsAvatarAdded { get; set; }
    public string? Name { get; set; }
    public string? Surname { get; set; }
    public string? JobTitle { get; set; }
    public string? PhoneNumber { get; set; }
    public bool MustSendActivationEmail { get; set; }
    public bool IsSuperAdmin { get; set; }
    public bool IsSuspended { get; set; }
    public string? ConcurrencyStamp { get; set; }
    public string? AssignedRoleId { get; set; }
    public string? AssignedUserGroupId { get; set; }
    public IReadOnlyList<string>? AttachmentIds { get; set; }
    public IReadOnlyList<string>? AttachmentUris { get; set; }
    public int NumberOfAttachments { get; set; } = 0;
    public bool IsApiUser { get; set; } = false;
    /// <summary>
    /// Defaults to an empty list so the handler's diff works when the field is omitted. An empty
    /// list means every existing link is removed.
    /// </summary>
    public List<GalsaroUserForPost> GalsaroUsers { get; set; } = new();

    /// <summary>
    /// Overwrites every listed field, so omitted optional values are written as null. UserName
    /// always mirrors Email.
    /// </summary>
    public void MapToEntity(ApplicationUser user)
    {
        if (user is null)
            throw new ArgumentNullException(nameof(user));

        user.UserName = Email;
        user.Email = Email;
        user.Name = Name;
        user.Surname = Surname;
        user.JobTitle = JobTitle;
        user.AvatarUri = AvatarUri;
        user.PhoneNumber = PhoneNumber;
        user.AcTellaNexUserGroupID = AssignedUserGroupId;
        user.IsSuperAdmin = IsSuperAdmin;
        user.IsSuspended = IsSuspended;
        user.IsApiUser = IsApiUser;
        user.ConcurrencyStamp = ConcurrencyStamp;

        AddOrRemoveUserAttachments(user);
    }

    private void AddOrRemoveUserAttachments(ApplicationUser user)
    {
        if (AttachmentIds is not null)
        {
            // An attachment is kept only if its Id string appears in AttachmentIds. For example,
            // ids ["1","3"] against stored 1, 2, 3 removes 2. A null list keeps everything, and an
            // empty list removes everything.
            var attachmentsToBeDeleted = user.UserAttachments
                .Where(ua => AttachmentIds.All(aid => aid != ua.Id.ToString())).ToList();
            foreach (var attachment in attachmentsToBeDeleted)
                user.UserAttachments.Remove(attachment);
        }
        if (AttachmentUris?.Any() == true)
        {
            // FileName is the text after the last "/", so "docs/a/b.pdf" gives "b.pdf". A URI
            // without a slash is used whole.
            foreach (var attachment in AttachmentUris)
                user.UserAttachments.Add(new ApplicationUserAttachment
                    { FileUri = attachment, FileName = attachment.Split("/").Last(), UserId = user.Id });
        }
    }

    public class UpdateUserCommandHandler : IRequestHandler<UpdateUserCommand, Envelope<string>>
    {
        private readonly ApplicationUserManager _userManager;
        private readonly IApplicationDbContext _dbContext;

        public UpdateUserCommandHandler(ApplicationUserManager userManager, IApplicationDbContext dbContext)
        {
            _userManager = userManager;
            _dbContext = dbContext;
        }

        public async Task<Envelope<string>> Handle(UpdateUserCommand request, CancellationToken cancellationToken)
        {
            var user = await _userManager.Users
                .Include(u => u.Claims)
                .Include(u => u.UserAttachments)
                .Include(u => u.UserRoles)!
                .ThenInclude(r => r.Role)!.ThenInclude(r => r!.RoleClaims)!
                .Where(u => u.Id == request.Id)
                .FirstOrDefaultAsync(cancellationToken);

            if (user is null)
                return Envelope<string>.Result
                    .NotFound(Resource.ValidationError_UnableToLoadUser);
            // Runs before MapToEntity, which copies the request's stamp onto the entity, so the
            // stored stamp is what gets compared.
            _userManager.CheckForConcurrencyConflict(user.ConcurrencyStamp, request.ConcurrencyStamp);

            request.MapToEntity(user);


            // The link IDs are compared lower-cased. For example, stored {"a","b"} against
            // incoming {"B","c"} removes "a", adds "c" and keeps "b".
            var existingDUsers = await _dbContext.AcGalsaroUsers.Where(t => t.AcERPUserID == user.Id).ToListAsync(cancellationToken);
            var incomingUsers = request.GalsaroUsers.Select(c => c.GalsaroUserLinkID.ToLower()).ToHashSet();
            var dUsersToRemove = existingDUsers.Where(c => !incomingUsers.Contains(c.AcGalsaroUserLinkID.ToLower())).ToList();
            var existingUsersLookup = existingDUsers
                    .Select(c => c.AcGalsaroUserLinkID.ToLower())
                    .ToHashSet();
            var dUsersToAdd = request.GalsaroUsers
                .Where(c => !existingUsersLookup.Contains(c.GalsaroUserLinkID.ToLower()))
                .ToList();
            bool hasErrorAdd = false;
            List<string> errorMessageAdd = new();
            List<AcGalsaroUsers> galsaroUsersAdd = new();
            foreach (var du in dUsersToAdd)
            {
                // Each new link's configuration and Galsaro user pair is checked against the whole
                // table. A match is recorded and the loop continues, so all conflicts are reported
                // together.
                var galsaroUserExist = await _dbContext.AcGalsaroUsers.AnyAsync(
                    t => t.AcGalsaroConfigurationID == du.GalsaroConfigurationID
                      && t.AcGalsaroUserID == du.GalsaroAcUserID,
                    cancellationToken);
                if (galsaroUserExist)
                {
                    hasErrorAdd = true;
                    errorMessageAdd.Add($"User '{du.GalsaroAcUserID}' with Configuration '{du.GalsaroConfigurationID}'");
                    continue;
                }

                galsaroUsersAdd.Add(new AcGalsaroUsers
                {
                    AcGalsaroUserLinkID = du.GalsaroUserLinkID,
                    AcERPUserID = user.Id,
                    AcGalsaroUserID = du.GalsaroAcUserID,
                    AcGalsaroConfigurationID = du.GalsaroConfigurationID
                });
            }
            // Returns before any removal or addition is staged and before UpdateAsync or
            // SaveChangesAsync runs, so no link change is written.
            if (hasErrorAdd)
            {
                string message;
                if (errorMessageAdd.Count > 0) //if there is at least one error
                {
                    message = "Cannot Edit user. The following GalsaRo User has been taken: " + string.Join("; ", errorMessageAdd);
                }
                else
                {
                    message = "Cannot Edit user. There are GalsaRo User are already taken";
                }
                return Envelope<string>.Result.ServerError(message);
            }
            // These changes are only staged here. They are written by the SaveChangesAsync call
            // after the identity update.
            if (dUsersToRemove.Count > 0)
            {
                _dbContext.AcGalsaroUsers.RemoveRange(dUsersToRemove);
            }
            if (galsaroUsersAdd.Count > 0)
            {
                await _dbContext.AcGalsaroUsers.AddRangeAsync(galsaroUsersAdd, cancellationToken);
            }
            // The activation email is sent only when it is requested and the email is not yet
            // confirmed.
            if (request.MustSendActivationEmail && !user.EmailConfirmed)
                await _userManager.SendActivationEmailAsync(user);

            if (user.VerificationCode.IsNullOrEmpty())
            {
                // The first six hex characters of a new GUID, upper-cased, e.g. "3F9A0C", that no
                // other user holds, as the code alone finds its user when access rights are
                // verified. An existing code is never replaced.
                do user.VerificationCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
                while (await _userManager.Users.AnyAsync(u => u.Id != user.Id && u.VerificationCode == user.VerificationCode));
            }

            // The identity update goes first. Staged link changes are saved only when it succeeds,
            // so a failed update leaves the links untouched.
            var identityResult = await _userManager.UpdateAsync(user);
            if (identityResult.Succeeded)
            {
                await _dbContext.SaveChangesAsync();
            }

            // Both branches return failures the same way, with status 500. Only the success
            // message differs for static users.
            return
                user.IsStatic
                    ? !identityResult.Succeeded
                        ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(),
                            HttpStatusCode.InternalServerError)
                        : Envelope<string>.Result.Ok(Resource.General_UserHasBeenUpdatedSuccessfullyWithoutUpdateRoles)
                    : !identityResult.Succeeded
                        ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(),
                            HttpStatusCode.InternalServerError)
                        : Envelope<string>.Result.Ok(Resource.General_UserHasBeenUpdatedSuccessfully);
        }
    }
}

/// <summary>
/// Runs before the handler and rejects requests that lack an Id, a Name or a user group.
/// </summary>
public class UpdateUserCommandValidator : AbstractValidator<UpdateUserCommand>
{
    public UpdateUserCommandValidator()
    {
        RuleFor(v => v.Id)
            .NotEmpty().WithMessage(Resource.ValidationError_InvalidUseIId);

        RuleFor(v => v.Name)
            .NotEmpty().WithMessage(Resource.ValidationError_FirstNameIsRequired);

        // Email is checked only when it is present. It must be a valid address of 6 to 100
        // characters and must not be either of the two reserved values.
        When(x => !string.IsNullOrEmpty(x.Email), () =>
        {
            RuleFor(v => v.Email)
           .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible).WithMessage(v => string.Format(Resource.ValidationError_UsernameInvalid, v.Email))
           .MaximumLength(100).WithMessage(Resource.ValidationError_UsernameNotExceed200Characters)
           .MinimumLength(6).WithMessage(Resource.ValidationError_UsernameAtLeast6Characters)
           .Must(email => email is not "admin@demo" and not "smart@support").WithMessage(Resource.ValidationError_UsernameAdmin);
        });

        // The message is built by inserting the user group label plus " ID" into the generic "is
        // required" text.
        RuleFor(m => m.AssignedUserGroupId)
        .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.UserGroup_UserGroup, " ID")));
    }
}
