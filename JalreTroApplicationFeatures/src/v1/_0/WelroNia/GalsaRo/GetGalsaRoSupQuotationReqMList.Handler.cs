/*
 * Lists supplier quotation-request headers for one tenant connection and location. The flow
 * matches the line query: a setup check through IWelroNiaService, then Ok with an empty list when
 * the tenant is not set up, or BadRequest when no current connection is resolved. After that, a
 * read-committed transaction scope wraps one call to DYM_GetSupQuotationReqMList on the shared
 * multi-tenant database. Supplier and stock-department filters from the request pass through as
 * procedure arguments, and the rows come back with a UTC sync time.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoSupQuotationReqMListHandler : IRequestHandler<GetGalsaRoSupQuotationReqMListQuery, Envelope<GetGalsaRoSupQuotationReqMListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public GetGalsaRoSupQuotationReqMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
        
    }
    public async Task<Envelope<GetGalsaRoSupQuotationReqMListResponse>> Handle(GetGalsaRoSupQuotationReqMListQuery request, CancellationToken cancellationToken)
    {
        var objectHelper = new ObjectHelper();

        try
        {
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(
                new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                }
            );

            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                // An unconfigured tenant is reported through the returned CheckWelroNiaSetup flag
                // rather than an error status.
                return Envelope<GetGalsaRoSupQuotationReqMListResponse>.Result.Ok(new GetGalsaRoSupQuotationReqMListResponse()
                    { CheckWelroNiaSetup = checkWelroNiaSetup, SupQRMList = [] }
                );
            }

            if (checkWelroNiaSetup.CurrentConnection == null)
            {
                // string.Format fills the first placeholder of the not-found text with the
                // connection label.
                return Envelope<GetGalsaRoSupQuotationReqMListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound,
                    AppResources.Resource.WelroNia_DBConnection));
            }

            var processSQRMList = new List<GalsaRoSupQRM>();
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // Failures here are logged and returned to the caller as a server error.
            try
            {
                // The scope allows two minutes and flows across the await below; leaving without
                // Complete rolls it back.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2),
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    using var sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();

                    var sql = $"EXEC DYM_GetSupQuotationReqMList @ConnectionID, @LocationID, @SupplierID, @IsFilterStockDepartment, @FilterStockDepartmentID";

                    var parameters = new DynamicParameters();
                    // Uses the connection ID resolved by the setup check rather than the raw
                    // request value.
                    parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID,
                        System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String,
                        System.Data.ParameterDirection.Input);
                    // SupplierID has no validator rule, so it can reach the procedure empty or
                    // null; the procedure decides what that means.
                    parameters.Add("@SupplierID", request.SupplierID, System.Data.DbType.String,
                        System.Data.ParameterDirection.Input);
                    // The flag travels as a one-character string: true sends Y and false sends N,
                    // next to a department ID that defaults to an empty string.
                    parameters.Add("@IsFilterStockDepartment", request.IsFilterStockDepartment ? 'Y' : 'N',
                        System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID,
                        System.Data.DbType.String, System.Data.ParameterDirection.Input);


                    // Columns map to GalsaRoSupQRM by name; the command may run up to 500 seconds.
                    var spResult = await sqlConnection.QueryAsync<GalsaRoSupQRM>(sql, parameters, commandTimeout: 500);

                    // Rows are returned unchanged, in the order the procedure produced them.
                    processSQRMList = spResult.Select(item =>
                    {
                        #region "Build Response"
                        return item;
                        #endregion
                    }).ToList();

                    sqlConnection.Close();

                    // Reached only after ToList has read every row, so the scope commits only on a
                    // full read.
                    tranScope.Complete();
                }
            }
            catch (Exception ex)
            {
                // The request is serialised into the log, so the filter values that led to the
                // failure are kept with it.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupQRMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupQuotationReqMListResponse>.Result.ServerError(ex.Message);
            }

            // SyncedDate is taken in UTC after the read.
            var response = new GetGalsaRoSupQuotationReqMListResponse() { CheckWelroNiaSetup = checkWelroNiaSetup, SupQRMList = processSQRMList, SyncedDate = DateTime.UtcNow };

            return Envelope<GetGalsaRoSupQuotationReqMListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Covers failures outside the database block, such as the setup check; these are
            // returned without being logged.
            return Envelope<GetGalsaRoSupQuotationReqMListResponse>.Result.ServerError(ex.Message);
        }
    }
}
