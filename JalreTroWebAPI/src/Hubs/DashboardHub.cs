/*
 * SignalR hub that [Authorize] limits to authenticated users, with connection handling left to the
 * base Hub.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace JalreTro.WebAPI.Hubs;

[Authorize]
public class DashboardHub : Hub
{
    public override Task OnConnectedAsync()
    {
        return base.OnConnectedAsync();
    }
}
