/*
 * Carries the flat, mixed list of dashboard rows built by GetDashboardCommandHandler.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcDashboardObjects;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetDashboard
{
    public class GetDashboardResponse
    {
        public List<AcDashboard> dashboardList { get; set; }
    }
}
