/*
 * Lists the supplier purchase request headers for one location by running
 * DYM_GetSupPurchaseReqMList against the shared multi-tenant database, optionally narrowed to one
 * stock department. The handler checks through IWelroNiaService that the connection is set up. It
 * then passes four values to the procedure: the connection ID from that check, the location, a Y/N
 * department filter flag and the department ID. Each returned row maps to GalsaRoSupPRM.
 * Successful responses carry the setup result and a UTC sync time, and failures become error
 * envelopes.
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
public class GetGalsaRoSupPurchaseReqMListHandler : IRequestHandler<GetGalsaRoSupPurchaseReqMListQuery, Envelope<GetGalsaRoSupPurchaseReqMListResponse>>
{
    /// <summary>
    /// Its CheckWelroNiaSetup result gates the query and supplies the connection ID used as a
    /// procedure parameter.
    /// </summary>
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public GetGalsaRoSupPurchaseReqMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    /// <summary>
    /// There are four outcomes. The result is Ok with an empty list when the connection is not set
    /// up, BadRequest when no current connection record exists, ServerError on an exception, and
    /// otherwise Ok with the rows.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupPurchaseReqMListResponse>> Handle(GetGalsaRoSupPurchaseReqMListQuery request, CancellationToken cancellationToken)
    {

        ObjectHelper _objectHelper = new ObjectHelper();
        try
        {
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
            // No query runs here, and SyncedDate keeps its default value in this response.
            if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
            {
                return Envelope<GetGalsaRoSupPurchaseReqMListResponse>.Result.Ok(new GetGalsaRoSupPurchaseReqMListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPRMList = new List<GalsaRoSupPRM>()
                });
            }

            // A set-up connection with no current connection record is treated as a bad request.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                var strErrorMessage = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection);
                return Envelope<GetGalsaRoSupPurchaseReqMListResponse>.Result.BadRequest(strErrorMessage);
            }

            var processSPRMList = new List<GalsaRoSupPRM>();
            // Every call uses the same shared connection string, whatever the request's
            // connection.
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                // The scope is ReadCommitted with async flow enabled, so the connection opened
                // below enlists in a transaction that stays ambient across the await.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                        // The EXEC text passes the variables by position, so their order here must
                        // match the procedure's parameter list.
                        string sql = "EXEC DYM_GetSupPurchaseReqMList @ConnectionID, @LocationID, @IsFilterStockDepartment, @FilterStockDepartmentID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                        parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String);
                        // The flag is sent as a character: true becomes 'Y', and false, the
                        // default, becomes 'N'.
                        parameters.Add("@IsFilterStockDepartment", (request.IsFilterStockDepartment ? 'Y' : 'N'), System.Data.DbType.String);
                        // The query defaults this to an empty string, so an omitted value is sent
                        // as empty text rather than null.
                        parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID, System.Data.DbType.String);

                        // Result columns bind to GalsaRoSupPRM by property name. commandTimeout is
                        // in seconds.
                        var spResult = await sqlConnection.QueryAsync<GalsaRoSupPRM>(sql, parameters, commandTimeout: 500);

                        // The rows are copied into a list; if no rows match, the list is empty.
                        processSPRMList = spResult.Select(item => item).ToList();

                        sqlConnection.Close();
                        // Skipped when the query throws, in which case disposing the scope rolls
                        // back.
                        tranScope.Complete();
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the failure and returns it as a server error.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupPRMList", "Handle",
           JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupPurchaseReqMListResponse>.Result.ServerError(ex.Message);
            }

            // SyncedDate is the UTC time of this response.
            var response = new GetGalsaRoSupPurchaseReqMListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupPRMList = processSPRMList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoSupPurchaseReqMListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions from the setup check or from building the response reach here and are
            // returned without being logged.
            return Envelope<GetGalsaRoSupPurchaseReqMListResponse>.Result.ServerError(ex.Message);
        }


    }
}
/// <summary>
/// ConnectionID and LocationID are required; the department filter is optional and off by default.
/// </summary>
public class GetGalsaRoSupPurchaseReqMListQuery : IRequest<Envelope<GetGalsaRoSupPurchaseReqMListResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public bool IsFilterStockDepartment { get; set; } = false;
    public string FilterStockDepartmentID { get; set; } = "";
}

public class GetGalsaRoSupPurchaseReqMListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    public List<GalsaRoSupPRM> SupPRMList { get; set; } = new List<GalsaRoSupPRM>();
}

/// <summary>
/// One request header row as returned by the procedure, matched to properties by column name.
/// </summary>
public class GalsaRoSupPRM
{
    public string AcSupPurchaseOrderReqMID { get; set; }
    public string RefDocumentNo { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public string AcLocationID { get; set; }
    public string AcStockDepartmentID { get; set; }
    public string DocumentMID { get; set; }
}

/// <summary>
/// Only the connection and the location are validated; neither filter field has a rule.
/// </summary>
public class GetGalsaRoSupPurchaseReqMListQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseReqMListQuery>
{
    public GetGalsaRoSupPurchaseReqMListQueryValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
          .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
        // The location message formats General_Location on its own before inserting it into
        // Item_IsRequired.
        RuleFor(v => v.LocationID).Cascade(CascadeMode.Stop)
        .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_Location)));
    }
}
