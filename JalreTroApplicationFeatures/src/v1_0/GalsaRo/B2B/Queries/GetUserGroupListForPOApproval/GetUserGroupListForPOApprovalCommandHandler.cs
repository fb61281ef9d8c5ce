/*
 * Returns approval user groups for the requested departments. It finds the tenant's configuration
 * row and queries that configuration's SQL Server database with Dapper. Parents of level-2
 * departments are first appended to the request list, then the user groups of every level-1
 * department in that list are fetched and concatenated.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemsForPORequestCreation;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetUserGroupListForPOApproval;
public class GetUserGroupListForPOApprovalCommandHandler : IRequestHandler<GetUserGroupListForPOApprovalCommand, Envelope<GetUserGroupListForPOApprovalResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;
    public GetUserGroupListForPOApprovalCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetUserGroupListForPOApprovalResponse>> Handle(GetUserGroupListForPOApprovalCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var response = new GetUserGroupListForPOApprovalResponse();
            response.userGroupList = new List<UserGroupInfo>();
            // This is the same list object as request.departmentList, not a copy, so parents
            // appended below are also seen by the level-1 loop at the end.
            var departmentsToReturn = request.departmentList;
            var allDepartments = new List<DepartmentInfo>();

            // IDs are compared as upper-cased strings, so case is ignored. With no match
            // galsaroConfig is null, and reading its connection string later throws into the catch
            // block.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                                   && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // ImplicitDistributedTransactions is a static, process-wide setting that is supported
            // only on Windows.
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;
            if (request.departmentList.Where(d => d.NodeLevel == 2).Any())
            {
                using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var queryResult = await conn.QueryAsync<DepartmentInfo>($"Select SD.AcStockDepartmentID AS DepartmentID, SD.AcStockDepartmentDesc AS Description, SD.AcStockDepartmentIDParentID AS DepartmentParentId, SD.NodeOrderNo AS Ordering, SD.NodeLevel AS NodeLevel FROM AcStockDepartment SD ");
                    if (queryResult != null)
                    {
                        allDepartments.AddRange(queryResult.ToList());
                    }
                }
                // ToList takes a snapshot because departmentsToReturn, which is this same list,
                // grows inside the loop, and enumerating the list while it changes would throw.
                var departments = request.departmentList.Where(d => d.NodeLevel == 2).ToList();
                foreach (var department in departments)
                {
                    // Example: a level-2 department with parent 7 adds department 7 only if 7 is
                    // in allDepartments and not already in the list, so each parent is added once;
                    // after this check FirstOrDefault cannot return null.
                    if (allDepartments.Where(d => d.DepartmentId == department.DepartmentParentId).Any())
                    {
                        if (!departmentsToReturn.Where(d => d.DepartmentId == department.DepartmentParentId).Any())
                        {
                            departmentsToReturn.Add(allDepartments.Where(d => d.DepartmentId == department.DepartmentParentId).FirstOrDefault());
                        }
                    }
                }

            }
            // Appended parents are included here only when their stored NodeLevel is 1. Each
            // department gets its own connection and query, so a department listed twice
            // contributes its groups twice.
            foreach (var department in request.departmentList.Where(d => d.NodeLevel == 1))
            {
                using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var queryResult = await conn.QueryAsync<UserGroupInfo>("SELECT AcApprovalUserGroupID As 'Id', AcApprovalUserGroupDesc As 'Description',AcStockDepartmentID As 'Department' FROM AcApprovalUSerGroup WHERE AcStockDepartmentID = @DepartmentID ",
                 new { DepartmentID = department.DepartmentId });
                    if (queryResult != null)
                    {
                        response.userGroupList.AddRange(queryResult.ToList());
                    }
                }
            };

            return Envelope<GetUserGroupListForPOApprovalResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception, such as a null department list or a missing configuration, becomes a
            // generic BadRequest without the exception details.
            return Envelope<GetUserGroupListForPOApprovalResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing, false);
        }

    }
    /// <summary>
    /// True only when the dictionary is non-null and holds at least one entry.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
