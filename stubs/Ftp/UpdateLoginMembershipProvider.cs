// Part of the FTP stand-in (stand-in for the maker's update server, ftp.updates.example, which cannot be had here).
// Accepts the one login the update server gives out; every other login is refused.
using System.Security.Claims;
using FubarDev.FtpServer.AccountManagement;

namespace FtpStandIn;

public class UpdateLoginMembershipProvider : IMembershipProvider
{
    private readonly string _user;
    private readonly string _password;

    public UpdateLoginMembershipProvider(string user, string password)
    {
        _user = user;
        _password = password;
    }

    public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
    {
        if (username != _user || password != _password)
            return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));

        var identity = new ClaimsIdentity(new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, username) }, "ftp");
        return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
    }
}
