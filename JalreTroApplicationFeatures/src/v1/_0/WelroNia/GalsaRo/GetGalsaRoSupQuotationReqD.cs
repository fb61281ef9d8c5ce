/*
 * Returns the lines of one supplier quotation request by running DYM_GetSupQuotationReqDList on
 * the shared multi-tenant database. The handler follows the same sequence as the purchase request
 * handlers. The WelroNia setup check runs first, then the procedure runs with the connection ID
 * from that check and the quotation request master ID. Each row maps to GalsaRoSupQRD. Successful
 * responses carry the setup result, and the lines go into the response's SupPRDList property.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Transactions;
using static Dapper.SqlMapper;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
public class GetGalsaRoSupQuotationReqDListHandler : IRequestHandler<GetGalsaRoSupQuotationReqDListQuery, Envelope<GetGalsaRoSupQuotationReqDListResponse>>
{
    /// <summary>
    /// Used once per request to run the setup check that gates the query.
    /// </summary>
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public GetGalsaRoSupQuotationReqDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    /// <summary>
    /// Returns Ok with no lines when the connection is not set up, and BadRequest when there is no
    /// current connection. An exception gives ServerError. Otherwise the result is Ok with the
    /// lines and a UTC sync time.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupQuotationReqDListResponse>> Handle(GetGalsaRoSupQuotationReqDListQuery request, CancellationToken cancellationToken)
    {

        ObjectHelper _objectHelper = new ObjectHelper();
        try
        {
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
            // Not being set up returns success with an empty list, so callers must read
            // CheckWelroNiaSetup to tell this case apart from a request that has no lines.
            if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
            {
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.Ok(new GetGalsaRoSupQuotationReqDListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPRDList = new List<GalsaRoSupQRD>()
                });
            }

            // Must follow the setup check, because CurrentConnection is dereferenced for the
            // procedure parameter below.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                var strErrorMessage = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection);
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.BadRequest(strErrorMessage);
            }

            var processSQRDList = new List<GalsaRoSupQRD>();
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                // Enables async flow so the ambient ReadCommitted transaction, limited to two
                // minutes, still applies after the await.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                        string sql = "EXEC DYM_GetSupQuotationReqDList @ConnectionID, @AcSupQuotationReqMID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                        // Taken straight from the request, while the connection ID comes from the
                        // setup result.
                        parameters.Add("@AcSupQuotationReqMID", request.AcSupQuotationReqMID, System.Data.DbType.String);

                        // The 500-second command timeout applies to this single call.
                        var spResult = await sqlConnection.QueryAsync<GalsaRoSupQRD>(sql, parameters, commandTimeout: 500);

                        // Copies the rows into a list, which is empty if the procedure returns
                        // none.
                        processSQRDList = spResult.Select(item => item).ToList();

                        sqlConnection.Close();
                        // Reached only when the query succeeds; otherwise disposing the scope
                        // rolls it back.
                        tranScope.Complete();
                    }
                }

            }
            catch (Exception ex)
            {
                // After logging, the failure is answered with a server error.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupQRDList", "Handle",
           JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.ServerError(ex.Message);
            }

            var response = new GetGalsaRoSupQuotationReqDListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupPRDList = processSQRDList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.Ok(response);

        }
        catch (Exception ex)
        {
            // Catches failures from the setup check or from building the response and returns them
            // without logging.
            return Envelope<GetGalsaRoSupQuotationReqDListResponse>.Result.ServerError(ex.Message);
        }

    }
}
/// <summary>
/// ConnectionID picks the setup record, and AcSupQuotationReqMID picks the quotation request whose
/// lines are read.
/// </summary>
public class GetGalsaRoSupQuotationReqDListQuery : IRequest<Envelope<GetGalsaRoSupQuotationReqDListResponse>>
{
    public string ConnectionID { get; set; }
    public string AcSupQuotationReqMID { get; set; }
}
