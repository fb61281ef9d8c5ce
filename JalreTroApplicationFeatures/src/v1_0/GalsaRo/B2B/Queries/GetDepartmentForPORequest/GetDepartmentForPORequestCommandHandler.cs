/*
 * Finds the tenant's Galsaro configuration through EF Core, decodes its connection string, and
 * queries that SQL Server database for the active stock departments tied to the vendor's stock
 * items. Departments climbs each department's parent chain and appends the ancestors to the same
 * list. MapToNode then links every entry to its children in place. Only level-1 roots are
 * returned, each with its direct children cut down to the IDs in departmentListString. Any
 * exception in Handle becomes a BadRequest with a fixed resource message.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentForPORequest;

public class GetDepartmentForPORequestCommandHandler : IRequestHandler<GetDepartmentForPORequestCommand, Envelope<GetDepartmentForPORequestResponse>>
{
    #region Class Variables
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;
    #endregion
    #region Constructor
    public GetDepartmentForPORequestCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }
    #endregion

    /// <summary>
    /// Runs four steps in order: vendor departments, their ancestors, the tree, then the root
    /// filter. The returned list holds only NodeLevel 1 entries; every other node is reached
    /// through ChildDepartments.
    /// </summary>
    public async Task<Envelope<GetDepartmentForPORequestResponse>> Handle(GetDepartmentForPORequestCommand request, CancellationToken cancellationToken)
    {
        try
        {
            GetDepartmentForPORequestResponse response = new GetDepartmentForPORequestResponse();
            response.departmentList = new List<DepartmentInfo>();

            // The string is split on ',' with no trimming, so "10,20" gives "10" and "20", but
            // "10, 20" gives "10" and " 20". " 20" then matches no DepartmentId in the filter
            // below. A null departmentListString throws here and ends in the BadRequest.
            var result = request.departmentListString.Split(',').ToList();

            // Both IDs are compared upper-cased. No matching configuration leaves galsaroConfig
            // null, and the next use throws.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // ImplicitDistributedTransactions is a process-wide static, so this affects every
            // ambient transaction in the process; it is left untouched on other operating systems.
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
            // GalsaroConStr is stored Base64-encoded and decoded only here; Dapper opens the
            // closed connection for each query and closes it again.
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // The WHERE test on SSA.AcSupplierID drops rows where the left joins found
                // nothing. Only departments holding a stock item linked to VendorCode come back,
                // and DISTINCT collapses a department reached through several items.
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
                    response.departmentList = queryResult.ToList();
                }

                List<DepartmentInfo> allDepartments = new List<DepartmentInfo>();

                // ToList gives Departments a separate list to walk while it appends to
                // response.departmentList. A null return from a failed Departments call makes
                // MapToNode throw, which ends in the BadRequest.
                List<DepartmentInfo> departmentList = await Departments(galsaroConfig.GalsaroConStr, queryResult.ToList(), response.departmentList);

                List<DepartmentInfo> departmentListForNode = await MapToNode(departmentList, result);

                // Only each root's direct children are checked against the requested IDs, so an
                // unlisted child is dropped together with its whole subtree. Deeper nodes stay as
                // MapToNode linked them.
                foreach (var dept in departmentListForNode.Where(d => d.NodeLevel == 1).ToList())
                {
                    dept.ChildDepartments = dept.ChildDepartments.Where(b => result.Contains(b.DepartmentId)).ToList();
                }
                response.departmentList = departmentListForNode.Where(d => d.NodeLevel == 1).ToList();
            }
            return Envelope<GetDepartmentForPORequestResponse>.Result.Ok(response);
        }

        catch (Exception)
        {
            // The exception is discarded, so the caller sees only the generic resource text.
            return Envelope<GetDepartmentForPORequestResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing);
        }
    }
    /// <summary>
    /// Climbs from each department by loading its parent row. A level-2 parent ends the climb,
    /// adding the parent, the department and the parent's own parent. A parent above level 2 is
    /// climbed by recursion, and a parent at level 1 or below is added as is. Example: D (level 4)
    /// has parent C (level 3), so the call recurses on C. C's parent B is level 2, so B, C and B's
    /// parent A are added; D is already in the list from the vendor query.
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
                            // Re-adding the department is harmless, because the final DistinctBy
                            // keeps one entry per DepartmentId.
                            departmentsToReturn.Add(departmentInfo);

                            // QueryFirstAsync throws when the level-2 parent's own parent row is
                            // missing, and the catch then makes the whole call return null.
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
                            // The inner call shares departmentsToReturn and returns a deduplicated
                            // copy of it, so this AddRange adds duplicates until DistinctBy
                            // removes them. A null from a failed inner call makes AddRange throw,
                            // so the failure passes up as null.
                            departmentsToReturn.AddRange(await Departments(galsaroConStr, deptl2.ToList(), departmentsToReturn));
                        }
                        else if (parentDepartment.Where(d => d.NodeLevel <= 2).Any())
                        {
                            departmentsToReturn.AddRange(parentDepartment);
                        }
                    }
                }
            }

            // DistinctBy keeps the first entry for each DepartmentId, so the vendor query's rows
            // win over copies added later.
            return departmentsToReturn.DistinctBy(d => d.DepartmentId).ToList();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Links the tree in place: for each entry, the entries whose DepartmentParentId equals its
    /// DepartmentId become its ChildDepartments, ordered by Ordering. The objects are shared, so
    /// the outer pass over the full list already links every level. The recursive call compares
    /// only siblings and normally finds nothing. The list comes back as passed in.
    /// </summary>
    private async Task<List<DepartmentInfo>> MapToNode(List<DepartmentInfo> departmentList, List<string> departmentsToFilter)
    {
        foreach (DepartmentInfo department in departmentList)
        {
            var childDepartments = departmentList
                    .Where(d => d.DepartmentParentId == department.DepartmentId)
                    .OrderBy(d => d.Ordering)
                    .ToList();

            if (childDepartments.Any())
            {
                department.ChildDepartments = await MapToNode(childDepartments, departmentsToFilter);
            }
        }

        return departmentList;
    }

    /// <summary>
    /// True only when the dictionary is non-null and holds at least one entry.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
