/*
 * Returns the lines of one supplier purchase request from the shared multi-tenant database by
 * running the DYM_GetSupPurchaseReqDList procedure. The handler first asks IWelroNiaService
 * whether the connection is set up. It then passes the connection ID from that result, with the
 * request master ID, to the procedure and maps each row to GalsaRoSupPRD. Each successful response
 * carries the setup result, and the query, response, row and validator types below describe what
 * the handler reads and returns. Failures become error envelopes instead of being thrown.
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
/// <summary>
/// Returns the detail lines of one supplier purchase request for a WelroNia connection. Callers
/// tell "not set up" from "no lines" by reading CheckWelroNiaSetup, not by the envelope status.
/// </summary>
public class GetGalsaRoSupPurchaseReqDListHandler : IRequestHandler<GetGalsaRoSupPurchaseReqDListQuery, Envelope<GetGalsaRoSupPurchaseReqDListResponse>>
{
    /// <summary>
    /// Supplies the setup check, whose result decides whether the database is queried at all.
    /// </summary>
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    /// <summary>
    /// Read only for the MultiTenantSharedDbConnection connection string.
    /// </summary>
    private readonly IConfiguration _configuration;
    public GetGalsaRoSupPurchaseReqDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    /// <summary>
    /// Returns Ok with an empty list when the connection is not set up, and BadRequest when it is
    /// set up but has no current connection record. Any exception gives ServerError. Otherwise the
    /// result is Ok with the rows and a sync time.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupPurchaseReqDListResponse>> Handle(GetGalsaRoSupPurchaseReqDListQuery request, CancellationToken cancellationToken)
    {

        ObjectHelper _objectHelper = new ObjectHelper();
        try
        {
            // The setup check must run first. It yields the connection record whose
            // AcWelroNiaConnectionID is passed to the procedure, rather than request.ConnectionID
            // itself.
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
            // A connection that is not set up is a normal outcome, not an error: no query runs and
            // SyncedDate stays at its default value.
            if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
            {
                return Envelope<GetGalsaRoSupPurchaseReqDListResponse>.Result.Ok(new GetGalsaRoSupPurchaseReqDListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPRDList = new List<GalsaRoSupPRD>()
                });
            }

            // Checked only after the setup flag, so a set-up connection without a current
            // connection record gets a BadRequest rather than an empty Ok.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                var strErrorMessage = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection);
                return Envelope<GetGalsaRoSupPurchaseReqDListResponse>.Result.BadRequest(strErrorMessage);
            }

            var processSPRDList = new List<GalsaRoSupPRD>();
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                // The scope uses ReadCommitted isolation and a two-minute timeout. Async flow must
                // be enabled so the ambient transaction survives the await on QueryAsync.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        // Opening the connection inside the scope enlists it in the ambient
                        // transaction.
                        sqlConnection.Open();
                        string sql = "EXEC DYM_GetSupPurchaseReqDList @ConnectionID, @AcSupPurchaseReqMID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                        parameters.Add("@AcSupPurchaseReqMID", request.AcSupPurchaseReqMID, System.Data.DbType.String);

                        // Columns map to GalsaRoSupPRD properties by name. A property with no
                        // matching column keeps its default.
                        var spResult = await sqlConnection.QueryAsync<GalsaRoSupPRD>(sql, parameters, commandTimeout: 500);

                        // Materializes the rows into a list; an empty result set gives an empty
                        // list, not null.
                        processSPRDList = spResult.Select(item => item).ToList();

                        sqlConnection.Close();
                        // Reached only when the query succeeds; if an exception skips it,
                        // disposing the scope rolls the transaction back.
                        tranScope.Complete();
                    }
                }

            }
            catch (Exception ex)
            {
                // A query failure is logged with the serialized exception and request, then
                // returned as a server error.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupPODList", "Handle",
           JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupPurchaseReqDListResponse>.Result.ServerError(ex.Message);
            }

            // SyncedDate is stamped in UTC when the response is built.
            var response = new GetGalsaRoSupPurchaseReqDListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupPRDList = processSPRDList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoSupPurchaseReqDListResponse>.Result.Ok(response);

        }
        catch (Exception ex)
        {
            // Exceptions outside the query block, such as from the setup check, are returned as a
            // server error without being logged.
            return Envelope<GetGalsaRoSupPurchaseReqDListResponse>.Result.ServerError(ex.Message);
        }

    }
}
/// <summary>
/// The validator below requires both IDs. ConnectionID selects the setup record, and
/// AcSupPurchaseReqMID selects the request whose lines are read.
/// </summary>
public class GetGalsaRoSupPurchaseReqDListQuery : IRequest<Envelope<GetGalsaRoSupPurchaseReqDListResponse>>
{
    public string ConnectionID { get; set; }
    public string AcSupPurchaseReqMID { get; set; }
}

public class GetGalsaRoSupPurchaseReqDListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is never null unless a caller sets it to null.
    /// </summary>
    public List<GalsaRoSupPRD> SupPRDList { get; set; } = new List<GalsaRoSupPRD>();
}

/// <summary>
/// One procedure row. The quantities and ItemNo start at 0, so a row that omits those columns
/// reports them as zero.
/// </summary>
public class GalsaRoSupPRD
{
    public string AcSupPurchaseOrderReqMID { get; set; }
    public string AcSupPurchaseOrderReqDID { get; set; }
    public string AcLocationID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public string StockBarcode { get; set; }
    private decimal _itemQuantity = 0;
    public decimal ItemQuantity { get { return _itemQuantity; } set { _itemQuantity = value; } }
    private decimal _balanceQuantity = 0;
    public decimal BalanceQuantity { get { return _balanceQuantity; } set { _balanceQuantity = value; } }
    private decimal _totalMatchQuantity = 0;
    public decimal TotalMatchQuantity { get { return _totalMatchQuantity; } set { _totalMatchQuantity = value; } }
    public string StockDescription1 { get; set; }
    public int ItemNo { get; set; } = 0;
}

/// <summary>
/// NotEmpty rejects null, empty and whitespace-only strings, and with Cascade Stop each property
/// reports at most one failure. Each message formats the resource text with " ID" or " MID" and
/// inserts it into Item_IsRequired.
/// </summary>
public class GetGalsaRoSupPurchaseReqDListQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseReqDListQuery>
{
    public GetGalsaRoSupPurchaseReqDListQueryValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
          .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
        RuleFor(v => v.AcSupPurchaseReqMID).Cascade(CascadeMode.Stop)
     .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_SupPOReq, " MID")));
    }
}
