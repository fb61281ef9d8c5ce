/*
 * Carries the level-1 departments, each with its direct children already filtered to the requested
 * IDs.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentForPORequest;

public class GetDepartmentForPORequestResponse
{
    public List<DepartmentInfo> departmentList { get; set; }
}
