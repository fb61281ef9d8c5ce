/*
 * Hangfire dashboard filter whose Authorize grants every request access.
 */
using Hangfire.Dashboard;

namespace JalreTro.WebAPI.Filters;

public class HangfireAuthorizationFilter : IDashboardAuthorizationFilter
{
    public bool Authorize(DashboardContext context)
    {
        return true;
    }
}
