/*
 * Builds signed access tokens and random refresh tokens. An access token gathers identity claims,
 * a tenant claim and permission names from both the user's roles and the user's group, then
 * appends the user's stored claims. Its expiry comes from the stored token settings, and it is
 * signed with HMAC-SHA256 using the JwtOptions key.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Access tokens carry the claims the API reads: "UserId", one "permissions" claim per permission
/// of the user's roles and per right the user's group allows ("Module.Object.Right", as the menu
/// reads them), "IsHostUser", the tenant name and the user's own claims. Their lifetime
/// comes from the token settings.
/// </summary>
public class TokenGeneratorService(IApplicationDbContext dbContext, IAppSettingsService appSettingsService, IConfiguration configuration) : ITokenGeneratorService
{
    public async Task<string> GenerateAccessTokenAsync(ApplicationUser user, bool hasPassword = true, bool isMobileLogin = false)
    {
        // A user without a TenantId, or whose tenant row is missing, counts as a host user and
        // gets no tenant claim.
        var tenant = user.TenantId == null ? null : await dbContext.Tenants.FirstOrDefaultAsync(t => t.Id == user.TenantId);
        var hostTenantName = configuration["AppOptions:AppTenantOptions:HostTenantName"];

        // IsHostUser is "true" when there is no tenant or the tenant's subdomain equals the
        // configured host tenant name.
        var claims = new List<Claim>
        {
            new("UserId", user.Id),
            new(ClaimTypes.Name, user.UserName ?? string.Empty),
            new(ClaimTypes.Email, user.Email ?? string.Empty),
            new("IsHostUser", (tenant == null || tenant.SubdomainName == hostTenantName) ? "true" : "false"),
            new("HasPassword", hasPassword ? "true" : "false")
        };
        if (tenant != null)
            claims.Add(new Claim(HttpContextExtensions.TenantClaimType, tenant.SubdomainName));

        var permissions = await dbContext.UserRoles.Where(ur => ur.UserId == user.Id)
                                                   .Join(dbContext.RoleClaims, ur => ur.RoleId, rc => rc.RoleId, (ur, rc) => rc)
                                                   .Where(rc => rc.ClaimType == "permissions")
                                                   .Select(rc => rc.ClaimValue)
                                                   .Distinct()
                                                   .ToListAsync();
        // Group rights are prefixed with the object's module: object Users of module Common with
        // right EDIT gives "Common.Users.EDIT". That is the same form as role permission claims,
        // so Union merges a right granted both ways into one claim.
        var groupRights = await (from gs in dbContext.AcTellaNexUserGroupSecurityAs
                                 join o in dbContext.AcTellaNexObject on gs.AcTellaNexObjectID equals o.AcTellaNexObjectID
                                 where gs.AcTellaNexUserGroupID == user.AcTellaNexUserGroupID && gs.IsAllow == "Y"
                                 select o.AcTellaNexObjectModuleID + "." + gs.AcTellaNexObjectID + "." + gs.AcTellaNexObjectSecurityID)
                                .ToListAsync();
        claims.AddRange(permissions.Union(groupRights).Select(p => new Claim("permissions", p!)));

        // Every stored user claim is copied, such as the administrator's StaffNo. A null value
        // becomes an empty string.
        var userClaims = await dbContext.UserClaims.Where(c => c.UserId == user.Id).ToListAsync();
        claims.AddRange(userClaims.Select(c => new Claim(c.ClaimType!, c.ClaimValue ?? string.Empty)));

        var tokenSettings = (await appSettingsService.GetTokenSettings()).Payload;
        // A null span gives 0, which makes the token expire at issue time. Minutes and any
        // unlisted unit use AddMinutes. Months truncate the span to whole months, so 1.5 becomes
        // 1.
        var timeSpan = tokenSettings.AccessTokenTimeSpan ?? 0;
        var expires = (UnitOfTime)tokenSettings.AccessTokenUoT switch
        {
            UnitOfTime.Hours => DateTime.UtcNow.AddHours(timeSpan),
            UnitOfTime.Days => DateTime.UtcNow.AddDays(timeSpan),
            UnitOfTime.Month => DateTime.UtcNow.AddMonths((int)timeSpan),
            _ => DateTime.UtcNow.AddMinutes(timeSpan)
        };

        // Issuer, audience and key come from the JwtOptions section. The key's UTF-8 bytes form
        // the HMAC-SHA256 signing key, so validation must use the same string.
        var jwtOptions = configuration.GetSection("JwtOptions");
        var descriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = jwtOptions["Issuer"],
            Audience = jwtOptions["Audience"],
            Expires = expires,
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtOptions["SecretKey"]!)),
                                                        SecurityAlgorithms.HmacSha256)
        };
        return new JsonWebTokenHandler().CreateToken(descriptor);
    }

    /// <summary>
    /// 64 bytes from a cryptographic random generator, Base64-encoded into an 88-character string.
    /// Nothing is stored here.
    /// </summary>
    public string GenerateRefreshToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
}
