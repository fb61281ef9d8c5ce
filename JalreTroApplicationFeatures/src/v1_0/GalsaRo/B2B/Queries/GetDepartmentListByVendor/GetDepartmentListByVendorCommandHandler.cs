/*
 * Returns a vendor's department tree from the tenant's external Galsaro database. The
 * configuration row found through EF Core supplies a Base64-encoded connection string, and Dapper
 * reads the vendor's active departments. Departments appends their ancestors to that same list,
 * and MapToNode links children to parents by reference. The response keeps only the level-1 roots
 * with their full subtrees. Failures anywhere in Handle become a BadRequest holding the exception
 * message.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentListByVendor;

public class GetDepartmentListByVendorCommandHandler : IRequestHandler<GetDepartmentListByVendorCommand, Envelope<GetDepartmentListByVendorResponse>>
{
    #region Class Variables
        private readonly IApplicationDbContext _dbContext;
	    private readonly DapperHelper _dapperHelper;
    #endregion	
    #region Constructor
	public GetDepartmentListByVendorCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }
    #endregion
    
    /// <summary>
    /// No filter applies to children here, so every linked descendant of a root is returned.
    /// </summary>
    public async Task<Envelope<GetDepartmentListByVendorResponse>> Handle(GetDepartmentListByVendorCommand request, CancellationToken cancellationToken)
    {
        try
        {
            GetDepartmentListByVendorResponse response = new GetDepartmentListByVendorResponse();
            response.departmentList = new List<DepartmentInfo>();

            // Both IDs are compared as upper-case strings, so letter case in the request does not
            // matter. A missing configuration leaves galsaroConfig null. The throw that follows
            // ends in the BadRequest below.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // Changes a static, process-wide transaction setting, and only on Windows.
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
            // Decoded at the point of use; Dapper opens and closes the connection around each
            // query.
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // The WHERE on SSA.AcSupplierID keeps only departments with a stock item whose
                // supplier row matches VendorCode. IsActive = 'Y' and DISTINCT then leave each
                // active department once, in NodeOrderNo order.
                var queryResult = await conn.QueryAsync<DepartmentInfo>("Select DISTINCT SD.AcStockDepartmentID AS DepartmentID, "
                                                                            + "SD.AcStockDepartmentDesc AS Description, "
                                                                            + "SD.AcStockDepartmentIDParentID AS DepartmentParentId, "
                                                                            + "SD.NodeOrderNo AS Ordering, "
                                                                            + "SD.NodeLevel AS NodeLevel "
                                                                            + "FROM AcStockDepartment SD "
                                                                            + "LEFT JOIN AcStockCompany SC ON SC.AcStockDepartmentID = SD.AcStockDepartmentID "
                                                                            + "LEFT JOIN AcStockSupplierAs SSA ON SC.AcStockID = SSA.AcStockID "
                                                                            + "WHERE SSA.AcSupplierID = @SupplierID "
                                                                            + "AND SD.IsActive = 'Y' "
                                                                            + "ORDER BY SD.NodeOrderNo ",
                                                                            new { SupplierID = request.VendorCode });

                if (queryResult != null)
                {
                    // Seeds the list that Departments extends with ancestors.
                    response.departmentList = queryResult.ToList();
                }

                List<DepartmentInfo> allDepartments = new List<DepartmentInfo>();

                // Reads every AcStockDepartment row with no filter; the tree-building below runs
                // inside this result's non-null check.
                var queryResult2 = await conn.QueryAsync<DepartmentInfo>("Select SD.AcStockDepartmentID AS DepartmentID, "
                                                                        + "SD.AcStockDepartmentDesc AS Description, "
                                                                        + "SD.AcStockDepartmentIDParentID AS DepartmentParentId, "
                                                                        + "SD.NodeOrderNo AS Ordering, "
                                                                        + "SD.NodeLevel AS NodeLevel "
                                                                        + "FROM AcStockDepartment SD ");

                if (queryResult2 != null)
                {
                    allDepartments = queryResult2.ToList();

                    // queryResult is turned into its own list for Departments to walk while it
                    // appends to response.departmentList. A null result from any failure inside
                    // Departments makes MapToNode throw, which reaches the catch.
                    List<DepartmentInfo> departmentList = await Departments(galsaroConfig.GalsaroConStr, queryResult.ToList(), response.departmentList);

                    // MapToNode returns its argument, so departmentListForNode and departmentList
                    // are the same list and the next line already sees the ChildDepartments links.
                    List<DepartmentInfo> departmentListForNode = await MapToNode(departmentList);

                    // Keeps roots only; lower levels stay reachable under them through
                    // ChildDepartments.
                    response.departmentList = departmentList.Where(d => d.NodeLevel == 1).ToList();
                }
            }

            return Envelope<GetDepartmentListByVendorResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // The exception's own text goes back to the caller as the error message.
            return Envelope<GetDepartmentListByVendorResponse>.Result.BadRequest(ex.Message);
        }        
    }

    /// <summary>
    /// Reads each department's parent row by DepartmentParentId, then follows one of three cases. A
    /// level-2 parent ends the climb, adding itself, the department and its own parent. A parent
    /// above level 2 is climbed further by recursion, and a parent at level 1 or below is added
    /// directly. Example: E (level 3) has level-2 parent G, so G, E and G's parent are added. F
    /// (level 2) has level-1 parent H, so H is added.
    /// </summary>
    private async Task<List<DepartmentInfo>>? Departments(string galsaroConStr, List<DepartmentInfo> departmentList, List<DepartmentInfo> departmentsToReturn)
    {
        try
        {
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConStr)))
            {
                foreach (DepartmentInfo departmentInfo in departmentList)
                {
                    var parentDepartment = await conn.QueryAsync<DepartmentInfo>("Select SD.AcStockDepartmentID AS DepartmentID, "
                                                                                    + "SD.AcStockDepartmentDesc AS Description, "
                                                                                    + "SD.AcStockDepartmentIDParentID AS DepartmentParentId, "
                                                                                    + "SD.NodeOrderNo AS Ordering, "
                                                                                    + "SD.NodeLevel AS NodeLevel "
                                                                                    + "FROM AcStockDepartment SD "
                                                                                    + "WHERE SD.AcStockDepartmentID = @DepartmentID ", new { DepartmentID = departmentInfo.DepartmentParentId });

                    List<DepartmentInfo>? dept = parentDepartment.Where(d => d.NodeLevel == 2).ToList();

                    if (parentDepartment != null)
                    {
                        List<DepartmentInfo>? deptl2 = parentDepartment.Where(d => d.NodeLevel > 2).ToList();

                        if (dept.Count() > 0)
                        {
                            departmentsToReturn.AddRange(dept);
                            departmentsToReturn.Add(departmentInfo);

                            // Throws when the level-2 parent has no parent row, so a missing top
                            // level makes this call return null.
                            var queryResult = await conn.QueryFirstAsync<DepartmentInfo>("Select SD.AcStockDepartmentID AS DepartmentID, "
                                                                                        + "SD.AcStockDepartmentDesc AS Description, "
                                                                                        + "SD.AcStockDepartmentIDParentID AS DepartmentParentId, "
                                                                                        + "SD.NodeOrderNo AS Ordering, "
                                                                                        + "SD.NodeLevel AS NodeLevel "
                                                                                        + "FROM AcStockDepartment SD "
                                                                                        + "WHERE SD.AcStockDepartmentID = @DepartmentID ", new { DepartmentID = dept.Select(d => d.DepartmentParentId).FirstOrDefault() });
                            if (queryResult != null)
                            {
                                departmentsToReturn.Add(queryResult);
                            }
                        }
                        else if (deptl2.Count() > 0)
                        {
                            // The recursive call shares the accumulator, and its deduplicated copy
                            // is appended, so entries appear twice until DistinctBy. A null from
                            // the inner call throws on AddRange and becomes null here too.
                            departmentsToReturn.AddRange(await Departments(galsaroConStr, deptl2.ToList(), departmentsToReturn));
                        }
                        else if (parentDepartment.Where(d => d.NodeLevel <= 2).Any())
                        {
                            departmentsToReturn.AddRange(parentDepartment);
                        }
                    }
                }
            }

            // The first occurrence of each DepartmentId survives, keeping the vendor query's rows
            // ahead of later duplicates.
            return departmentsToReturn.DistinctBy(d => d.DepartmentId).ToList();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Gives each entry, as ChildDepartments, the entries that point at it through
    /// DepartmentParentId, sorted by Ordering. The top-level pass over the whole list already wires
    /// every level because the objects are shared; the recursive pass over a child list compares
    /// only siblings. Entries without children keep their earlier ChildDepartments value.
    /// </summary>
    private async Task<List<DepartmentInfo>> MapToNode(List<DepartmentInfo> departmentList)
    {
        foreach (DepartmentInfo department in departmentList)
        {
            var childDepartments = departmentList
                    .Where(d => d.DepartmentParentId == department.DepartmentId)
                    .OrderBy(d => d.Ordering)
                    .ToList();

            if (childDepartments.Any())
            {
                department.ChildDepartments = await MapToNode(childDepartments);
            }
        }
    
        return departmentList;
    }

    /// <summary>
    /// Reports whether any validation error is present; null counts as none.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
