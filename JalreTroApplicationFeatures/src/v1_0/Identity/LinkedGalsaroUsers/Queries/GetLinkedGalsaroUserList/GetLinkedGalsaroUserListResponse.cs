/*
 * Lists the Galsaro links assigned to a user; the list starts empty, so it is not null by default.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Queries.GetLinkedGalsaroUserList;

public class GetLinkedGalsaroUserListResponse
{
    public List<GalsaroUserForPost> AssignedGalsaroUsers { get; set; } = new List<GalsaroUserForPost>();
}
