/*
 * Builds, for every enabled tenant in the main database, the user list held in each of its Galsaro
 * configuration databases, returned as GetTenantForEditResponse objects. Tenants and their
 * configurations come from IApplicationDbContext. Each configuration's connection string is
 * decoded and a SqlConnection is opened inside a RequiresNew transaction scope nested in a
 * per-tenant scope, where Dapper reads the AcUser rows. A tenant with no configurations is
 * skipped. An error while reading one tenant's configuration databases is logged before moving to
 * the next tenant, and any other error is logged and returned as a ServerError with the exception
 * message.
 */
using FluentFTP;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenantForEdit;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Dapper;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.Shared.Functions
{
    /// <summary>
    /// Has no fields; the handler always reads every enabled tenant.
    /// </summary>
    public class GetGalsaRoUserListQuery : IRequest<Envelope<GetGalsaRoUserListResponse>>
    {

        public GetGalsaRoUserListQuery()
        {

        }
    }

    /// <summary>
    /// Include all GalsaRo company profile and their GalsaroUserItem
    /// </summary>
    public class GetGalsaRoUserListResponse
    {
        /// <summary>
        /// Initialized to an empty list so it is never null.
        /// </summary>
        public List<GetTenantForEditResponse> ErpCompanyProfiles { get; set; } = new List<GetTenantForEditResponse>();
    }

    /// <summary>
    /// For each enabled tenant, reads its Galsaro configurations from the main database. It then
    /// opens each configuration's own database and reads its AcUser rows.
    /// </summary>
    public class GetGalsaRoUserListQueryHandler : IRequestHandler<GetGalsaRoUserListQuery, Envelope<GetGalsaRoUserListResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly ExceptionLogService _exceptionLogService;

        public GetGalsaRoUserListQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
        {
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
        }

        public async Task<Envelope<GetGalsaRoUserListResponse>> Handle(GetGalsaRoUserListQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // Get Available Tenant List from Main Db
                var ERPCompanyDBList = await _dbContext.Tenants.Where(t => t.Enabled == true).ToListAsync();
                // No enabled tenant gives a ServerError with Resource.APIError_TenantNotFound
                // instead of an Ok with an empty list.
                if (ERPCompanyDBList == null || ERPCompanyDBList.Count == 0) return Envelope<GetGalsaRoUserListResponse>.Result.ServerError(Resource.APIError_TenantNotFound);

                var response = new GetGalsaRoUserListResponse { ErpCompanyProfiles = new List<GetTenantForEditResponse>() };
                foreach (var erpCompanyDB in ERPCompanyDBList)
                {
                    // The tenant's configs start empty and are filled by the loop below.
                    GetTenantForEditResponse processERPCompany = GetTenantForEditResponse.MapFromEntity(erpCompanyDB, new List<GalsaroConfigForGet>());
                    bool hasValidConfig = false; // Track if we found valid configurations

                    // Get Galsaro Configurations
                    var galsaroConfigDBList = await _dbContext.AcGalsaroConfigurations.Where(t => t.TenantID == erpCompanyDB.Id).ToListAsync(cancellationToken);

                    // Skip this company if no configurations found
                    if (galsaroConfigDBList == null || galsaroConfigDBList.Count == 0)
                        continue;

                    // Caught per tenant. hasValidConfig turns true after each configuration is
                    // read, so a failure on a later configuration still leaves the tenant in the
                    // response with the configurations read so far. A failure on the first
                    // configuration drops the tenant.
                    try
                    {
                        // Outer per-tenant scope with a two-minute timeout here. Async flow is
                        // enabled so the ambient transaction survives the awaits inside.
                        using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                        {
                            #region Process Config List

                            foreach (var galsaroConfigDB in galsaroConfigDBList)
                            {
                                // The result of EncryptionService.DecodeFromBase64 on
                                // GalsaroConStr serves as this configuration's connection string.
                                string connectionString = EncryptionService.DecodeFromBase64(galsaroConfigDB.GalsaroConStr);
                                GalsaroConfigForGet processGalsaroConfig = GalsaroConfigForGet.MapFromEntity(galsaroConfigDB, new List<GalsaroCompanyItem>(), new List<GalsaroUserItem>());

                                #region Get User List
                                // Stays empty unless the query returns rows.
                                var processGalsaroUserList = new List<GalsaroUserItem>();
                                // RequiresNew starts a separate transaction rather than joining
                                // the outer ambient one. The connection opened inside therefore
                                // enlists only in its own transaction.
                                using (var tranScopeInner = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                                {

                                    // Try to Get Item List
                                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                                    {
                                        // Synchronous Open inside the inner scope, so the
                                        // connection enlists there; it blocks the thread while
                                        // connecting.
                                        sqlConnection.Open();
                                        // Fixed SQL with no interpolated values; rows come back
                                        // ordered by AcUserID.
                                        var sql = $"SELECT A.AcUserID, A.AcUserName From AcUser A Order By A.AcUserID";
                                        // Empty DynamicParameters, since the query takes no
                                        // parameters.
                                        var parameters = new DynamicParameters();

                                        // Dapper maps AcUserID and AcUserName onto GalsaroUserItem
                                        // by column name. The null transaction relies on the
                                        // ambient enlistment, and 500 is the command timeout in
                                        // seconds.
                                        var spResult = await sqlConnection.QueryAsync<GalsaroUserItem>(sql, parameters, null, 500);
                                        processGalsaroUserList = spResult.ToList();
                                        // Closed before the scope is completed; leaving the using
                                        // block would also close it.
                                        sqlConnection.Close();

                                        // Test Item List Scope
                                        tranScopeInner.Complete();
                                    }
                                }

                                // Add Test Results to Galsaro Config
                                if (processGalsaroUserList.Any())
                                {
                                    // ToList makes a separate copy of the list. With zero rows,
                                    // the config keeps the user list MapFromEntity gave it.
                                    processGalsaroConfig.GalsaroUsers = processGalsaroUserList.ToList();
                                }

                                #endregion

                                processERPCompany.GalsaroConfigs.Add(processGalsaroConfig);
                                hasValidConfig = true; // Mark as having valid configuration
                            }

                            #endregion

                            // Completed only after all configurations are read; an earlier throw
                            // disposes the scope uncompleted.
                            tranScope.Complete();
                        }


                    }
                    catch (Exception ex)
                    {
                        // Logged under GetGalsaroUserList and Handle, with the exception and the
                        // request serialized to JSON. Whether the tenant is still added then
                        // depends on hasValidConfig.
                        await _exceptionLogService.LogExceptionError("GetGalsaroUserList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                        // Skip problematic company and continue
                    }

                    // Only add company if it has at least one valid configuration
                    if (hasValidConfig)
                    {
                        response.ErpCompanyProfiles.Add(processERPCompany);
                    }
                }

                // Ok even if every tenant was skipped, in which case ErpCompanyProfiles is empty.
                return Envelope<GetGalsaRoUserListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Reached by failures outside the per-tenant try, such as reading tenants or
                // configurations from the main database. It logs under the same names as the inner
                // catch.
                await _exceptionLogService.LogExceptionError("GetGalsaroUserList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoUserListResponse>.Result.ServerError(ex.Message);
            }
        }
    }



}
