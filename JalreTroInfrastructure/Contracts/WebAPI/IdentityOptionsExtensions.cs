/*
 * Middleware that, on each /api request, reads the first row of the four Identity settings tables
 * through the request's IApplicationDbContext. It writes those values onto IdentityOptions before
 * passing control on. IOptions<IdentityOptions>.Value is one shared instance, so the written
 * values stay in place for every later consumer of the options, in this request and in later ones.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;

namespace JalreTro.Infrastructure.Contracts.WebAPI.WebAPI;

public static class IdentityOptionsExtensions
{
    /// <summary>
    /// The stored identity settings rows override the configured IdentityOptions, so settings edited
    /// through the API apply from the next request on.
    /// </summary>
    public static IApplicationBuilder UseIdentityOptions(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        // Other paths skip the database reads entirely and go straight to next.
        if (context.Request.Path.StartsWithSegments("/api"))
        {
            // If UseMultiTenancy has already switched this context, the settings are read from the
            // tenant database.
            var dbContext = context.RequestServices.GetRequiredService<IApplicationDbContext>();
            var options = context.RequestServices.GetRequiredService<IOptions<IdentityOptions>>().Value;

            // A missing row leaves that option group as it already was, whether it came from
            // configuration or from an earlier request.
            if (await dbContext.UserSettings.FirstOrDefaultAsync() is { } user)
            {
                // A null from the row lifts the character check, since Identity tests user name
                // characters only when this list is non-empty.
                options.User.AllowedUserNameCharacters = user.AllowedUserNameCharacters;
                options.User.RequireUniqueEmail = user.RequireUniqueEmail;
            }
            if (await dbContext.PasswordSettings.FirstOrDefaultAsync() is { } password)
            {
                options.Password.RequiredLength = password.RequiredLength;
                options.Password.RequiredUniqueChars = password.RequiredUniqueChars;
                options.Password.RequireNonAlphanumeric = password.RequireNonAlphanumeric;
                options.Password.RequireLowercase = password.RequireLowercase;
                options.Password.RequireUppercase = password.RequireUppercase;
                options.Password.RequireDigit = password.RequireDigit;
            }
            if (await dbContext.LockoutSettings.FirstOrDefaultAsync() is { } lockout)
            {
                options.Lockout.AllowedForNewUsers = lockout.AllowedForNewUsers;
                options.Lockout.MaxFailedAccessAttempts = lockout.MaxFailedAccessAttempts;
                // The double counts minutes, so 2.5 gives a span of 00:02:30.
                options.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(lockout.DefaultLockoutTimeSpan);
            }
            if (await dbContext.SignInSettings.FirstOrDefaultAsync() is { } signIn)
            {
                options.SignIn.RequireConfirmedEmail = signIn.RequireConfirmedEmail;
                options.SignIn.RequireConfirmedPhoneNumber = signIn.RequireConfirmedPhoneNumber;
            }
        }

        await next(context);
    });
}
