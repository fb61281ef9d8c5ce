/*
 * Reads the line rows of one supplier quotation request for a tenant connection. The handler first
 * asks IWelroNiaService whether the connection is set up. If it is not, the handler returns Ok
 * with no rows; if it is set up but has no current connection, it returns BadRequest. Otherwise it
 * opens the shared multi-tenant database inside a read-committed transaction scope and runs
 * DYM_GetSupQuotationReqDList with the resolved connection ID and the request's header ID. It
 * returns the rows with a UTC sync time, and any failure becomes ServerError carrying only the
 * exception message.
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

public class GetGalsaRoSupQuotationReqDListHandler : IRequestHandler<GetGalsaRoSupQuotationReqDListQuery, Envelope<GetGalsaRoSupQuotationReqDListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public GetGalsaRoSupQuotationReqDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    public async Task<Envelope<GetGalsaRoSupQuotationReqDListResponse>> Handle(GetGalsaRoSupQuotationReqDListQuery request, CancellationToken cancellationToken)
    {
        var objectHelper = new ObjectHelper();

        try
        {
            // The setup check receives the caller's ConnectionID; its result both gates the read
            // and is echoed in both Ok responses.
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(
                new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                }
            );

            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                // Not being set up is a normal outcome here, so this returns Ok rather than an
                // error; SyncedDate is not assigned on this path and stays DateTime.MinValue.
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.Ok(new GetGalsaRoSupQuotationReqDListResponse()
                    { CheckWelroNiaSetup = checkWelroNiaSetup, SupPRDList = [] }
                );
            }

            if (checkWelroNiaSetup.CurrentConnection == null)
            {
                // Replace swaps every "{0}" in the not-found resource text for the connection
                // label.
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.BadRequest(AppResources.Resource.Item_NotFound.Replace("{0}",
                    AppResources.Resource.WelroNia_DBConnection));
            }

            var supQRDList = new List<GalsaRoSupQRD>();
            var processSQRDList = new List<GalsaRoSupQRD>();
            
            // The same configured connection string serves every tenant; the tenant is picked only
            // by the @ConnectionID procedure argument.
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // Failures in this block are logged, and the caller gets ServerError carrying only
            // the message.
            try
            {
                // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across
                // the await below; leaving the block without Complete, as an exception does, rolls
                // the scope back.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = System.TimeSpan.FromMinutes(2),
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    using var sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();

                    var sql = $"EXEC DYM_GetSupQuotationReqDList @ConnectionID, @AcSupQuotationReqMID";

                    var parameters = new DynamicParameters();
                    // The procedure gets the connection ID resolved by the setup check, not
                    // request.ConnectionID as sent.
                    parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    parameters.Add("@AcSupQuotationReqMID", request.AcSupQuotationReqMID, System.Data.DbType.String, System.Data.ParameterDirection.Input);

                    // Dapper maps result columns to GalsaRoSupQRD properties by name;
                    // commandTimeout is in seconds, so the query may run up to 500 s.
                    var spResult = await sqlConnection.QueryAsync<GalsaRoSupQRD>(sql, parameters, commandTimeout: 500);

                    // The projection hands each row back unchanged, so the list keeps the
                    // procedure's row order.
                    processSQRDList = spResult.Select(item =>
                    {
                        #region "Return"

                        return item;

                        #endregion
                    }).ToList();

                    sqlConnection.Close();

                    // Complete is reached only after ToList has read every row, so the scope
                    // commits only when the whole read succeeded.
                    tranScope.Complete();
                }
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupQRDList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.ServerError(ex.Message);
            }

            // SyncedDate is taken in UTC after a successful read.
            var response = new GetGalsaRoSupQuotationReqDListResponse() { CheckWelroNiaSetup = checkWelroNiaSetup, SupPRDList = processSQRDList, SyncedDate = DateTime.UtcNow };

            return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // This outer catch covers the setup check and response building; unlike the inner one
            // it writes no log entry.
            return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.ServerError(ex.Message);
        }
    }
}
