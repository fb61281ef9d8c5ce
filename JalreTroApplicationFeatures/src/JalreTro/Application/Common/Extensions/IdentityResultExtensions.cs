/*
 * Turns ASP.NET Core Identity outcomes into dictionaries from a key to a localized message, so
 * sign-in results and identity errors come back in the same shape.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;
using JalreTro.AppResources;

namespace JalreTro.Application.Common.Extensions
{
    public static class IdentityResultExtensions
    {
        public static Dictionary<string, string> ToApplicationResult(this SignInResult signInResult)
        {
            var dicrionary = new Dictionary<string, string>();

            if (signInResult.IsLockedOut) dicrionary.Add("IsLockedOut", Resource.ValidationError_LockedOut);
            if (signInResult.IsNotAllowed) dicrionary.Add("IsNotAllowed", Resource.General_PleaseConfirmYourEmail);
            if (signInResult.RequiresTwoFactor) dicrionary.Add("RequiresTwoFactor", Resource.Others_2FAIsRequired);
            // Any unsuccessful result, including lockout, not-allowed and two-factor ones, also
            // gets the Failed entry, while a successful sign-in returns an empty dictionary.
            if (!signInResult.Succeeded) dicrionary.Add("Failed", Resource.ValidationError_InvalidLoginAttempt);

            return dicrionary;
        }

        public static Dictionary<string, string> ToApplicationResult(this IEnumerable<IdentityError> identityErrors)
        {
            // Error codes become keys, so two errors that share a code make ToDictionary throw.
            return identityErrors.ToDictionary(identityError => identityError.Code, identityError => identityError.Description);
        }
    }
}
