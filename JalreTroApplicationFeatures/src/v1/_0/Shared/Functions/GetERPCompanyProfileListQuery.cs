/*
 * Gathers, for every enabled tenant in the main database, the company list held in each of its
 * Galsaro configuration databases, and returns the tenants as GetTenantForEditResponse objects.
 * Tenants and configurations are read through IApplicationDbContext. Each configuration's database
 * is then read with Dapper over its own SqlConnection, inside a RequiresNew transaction scope
 * nested in a per-tenant scope. Tenants with no configurations are left out. An error while
 * reading one tenant's configuration databases is logged, and the loop moves on to the next
 * tenant. Any other error turns the whole call into a ServerError carrying the exception message.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenantForEdit;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using JalreTro.AppResources;
using Microsoft.EntityFrameworkCore;
using Dapper;
using System.Linq;

namespace JalreTro.Application.Features.v1._0.Shared.Functions;

/// <summary>
/// Carries no input; sending it always asks for the whole enabled-tenant list.
/// </summary>
public class GetERPCompanyProfileListQuery : IRequest<Envelope<GetERPCompanyProfileListResponse>>
{
    public GetERPCompanyProfileListQuery()
    {

    }
}

/// <summary>
/// Include all Enabled ERP Company Profiles & Galsaro Company List
/// </summary>
public class GetERPCompanyProfileListResponse
{
    /// <summary>
    /// Starts as an empty list, so the property is never null.
    /// </summary>
    public List<GetTenantForEditResponse> ErpCompanyProfiles { get; set; } = new List<GetTenantForEditResponse>();
}

/// <summary>
/// For each enabled tenant, reads its Galsaro configurations from the main database. It then opens
/// each configuration's own database and reads its AcCompany rows, ordered by name.
/// </summary>
public class GetCompanyProfileListQueryHandler : IRequestHandler<GetERPCompanyProfileListQuery, Envelope<GetERPCompanyProfileListResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;

    public GetCompanyProfileListQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
    {
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
    }

    public async Task<Envelope<GetERPCompanyProfileListResponse>> Handle(GetERPCompanyProfileListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Get ERP Company Profile List
            var erpCompanyProfileDBList = await _dbContext.Tenants.Where(t => t.Enabled == true).ToListAsync();
            // When no tenant is enabled, the caller gets a ServerError with
            // Resource.APIError_TenantNotFound rather than an Ok with an empty list.
            if(erpCompanyProfileDBList == null || erpCompanyProfileDBList.Count == 0 ) return Envelope<GetERPCompanyProfileListResponse>.Result.ServerError(Resource.APIError_TenantNotFound);

            var response = new GetERPCompanyProfileListResponse { ErpCompanyProfiles = new List<GetTenantForEditResponse>() };
            foreach(var erpCompanyDB in erpCompanyProfileDBList)
            {
                // The tenant's GalsaroConfigs start empty and are appended one by one in the loop
                // below.
                GetTenantForEditResponse processERPCompany = GetTenantForEditResponse.MapFromEntity(erpCompanyDB, new List<GalsaroConfigForGet>());
                bool hasValidConfig = false; // Track if we found valid configurations

                // Get Galsaro Configurations
                var galsaroConfigDBList = await _dbContext.AcGalsaroConfigurations.Where(t => t.TenantID == erpCompanyDB.Id).ToListAsync(cancellationToken);
                
                // Skip this company if no configurations found
                if (galsaroConfigDBList == null || galsaroConfigDBList.Count == 0)
                    continue;
                        
                // Errors are caught per tenant. hasValidConfig turns true after each configuration
                // is read. If a later configuration fails, the tenant still goes into the response
                // with the configurations read so far; if the first one fails, the tenant is left
                // out.
                try
                {
                    // Outer per-tenant scope with a one-minute timeout.
                    // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow
                    // the awaits inside it.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(1) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        #region Process Config List

                        foreach (var galsaroConfigDB in galsaroConfigDBList)
                        {
                            // The result of EncryptionService.DecodeFromBase64 on GalsaroConStr
                            // serves as this configuration's connection string.
                            string connectionString = EncryptionService.DecodeFromBase64(galsaroConfigDB.GalsaroConStr);
                            GalsaroConfigForGet processGalsaroConfig = GalsaroConfigForGet.MapFromEntity(galsaroConfigDB, new List<GalsaroCompanyItem>(), new List<GalsaroUserItem>());
                        
                            #region Get Company List

                            // Stays empty unless the query returns rows.
                            var processCompanyList = new List<GalsaroCompanyItem>();
                            // RequiresNew starts a separate transaction for each configuration,
                            // so the connection opened inside enlists in that one only.
                            using (var tranScopeInner = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                            {
                          
                                // Try to Get Item List
                                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                                {
                                    // Cancellation here throws into the per-tenant catch.
                                    await sqlConnection.OpenAsync(cancellationToken);
                                    var sql = $"SELECT A.AcCompanyID, A.AcCompanyName FROM AcCompany A ORDER BY A.AcCompanyName";

                                    // Dapper maps AcCompanyID and AcCompanyName onto
                                    // GalsaroCompanyItem by column name. transaction is null
                                    // because enlistment comes from the ambient scope, and 500 is
                                    // the command timeout in seconds.
                                    var spResult = await sqlConnection.QueryAsync<GalsaroCompanyItem>(sql, param: null, transaction: null, commandTimeout: 500);
                                    processCompanyList = spResult.ToList();
                                
                                    // Test Item List Scope
                                    tranScopeInner.Complete();
                                }
                            
                                // Add Test Results to Galsaro Config
                                if (processCompanyList.Any())
                                {
                                    // With zero rows, the config keeps whatever company list
                                    // MapFromEntity gave it.
                                    processGalsaroConfig.GalsaroCompanies = processCompanyList;
                                }
                            }
                            
                            #endregion

                            // Add Galsaro Config Result to List
                            processERPCompany.GalsaroConfigs.Add(processGalsaroConfig);
                            hasValidConfig = true; // Mark as having valid configuration
                        }
                        #endregion

                        // Completed only after every configuration is read; an earlier throw
                        // disposes the scope uncompleted.
                        tranScope.Complete();
                    }

                }
                catch (Exception ex)
                {
                    // Logged under GetGalsaroCompanyList and Handle, with the exception and the
                    // request serialized to JSON; the outer catch below does not log.
                    await _exceptionLogService.LogExceptionError("GetGalsaroCompanyList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Skip problematic company and continue
                }

                // Only add company if it has at least one valid configuration
                if (hasValidConfig)
                {
                    response.ErpCompanyProfiles.Add(processERPCompany);
                }
            }

            // Ok even if every tenant was skipped, in which case ErpCompanyProfiles is empty.
            return Envelope<GetERPCompanyProfileListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Reached by failures outside the per-tenant try, such as reading tenants or
            // configurations from the main database; returns the raw exception message.
            return Envelope<GetERPCompanyProfileListResponse>.Result.ServerError(ex.Message);
        }
    }
}
