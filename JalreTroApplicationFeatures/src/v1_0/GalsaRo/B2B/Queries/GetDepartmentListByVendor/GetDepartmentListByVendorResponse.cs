/*
 * Holds the vendor's level-1 departments, each carrying its linked child departments.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentListByVendor;

public class GetDepartmentListByVendorResponse
{
    public List<Common.Helpers.DepartmentInfo> departmentList { get; set; }
}
