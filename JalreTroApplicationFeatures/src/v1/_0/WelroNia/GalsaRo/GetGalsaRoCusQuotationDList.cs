/*
 * Returns the detail lines of one customer quotation, identified by AcCusQuotationMID, for a
 * WelroNia connection. Handle first checks the connection's WelroNia setup through
 * IWelroNiaService, and returns an empty success result when the setup is disabled. It then reads
 * the current connection's ID and passes it, with the quotation ID, to the
 * DYM_GetCusQuotationDList stored procedure. The procedure runs through Dapper on the shared
 * database inside a read-committed transaction scope. The rows come back with the setup result and
 * a UTC sync time, while the validator requires both request IDs to be non-empty.
 */
using AppResources = JalreTro.AppResources;
using Resource = JalreTro.AppResources.Resource;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using FluentValidation;
using Newtonsoft.Json;
using MediatR;
using Dapper;

using System.Data;
using System.Data.Common;
using System.Transactions;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

#region GetGalsaRoCusQuotationDList
public class GetGalsaRoCusQuotationDListHandler : IRequestHandler<GetGalsaRoCusQuotationDListQuery, Envelope<GetGalsaRoCusQuotationDListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoCusQuotationDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Three exits are possible: success with an empty list, bad request, or server error. Only
    /// success after the query carries a real SyncedDate; every other path leaves it at its
    /// default.
    /// </summary>
    public async Task<Envelope<GetGalsaRoCusQuotationDListResponse>> Handle(GetGalsaRoCusQuotationDListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            CheckWelroNiaSetupResponse welroNiaConn = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID,
            });

            //Only run further step if the Company WelroNia Setup Enabled.
            if (!welroNiaConn.IsWelroNiaSetup)
            {
                // A setup that is not enabled returns Ok, so callers must check
                // CheckWelroNiaSetup.IsWelroNiaSetup to tell this apart from a quotation that has
                // no lines.
                return Envelope<GetGalsaRoCusQuotationDListResponse>.Result.Ok(new GetGalsaRoCusQuotationDListResponse
                {
                    CheckWelroNiaSetup = welroNiaConn,
                    CusQDList = new List<GalsaRoCusQD>()
                });
            }

            // Required before reading AcWelroNiaConnectionID below. Without this check, a missing
            // connection would surface as a server error.
            if (welroNiaConn.CurrentConnection == null)
                return Envelope<GetGalsaRoCusQuotationDListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

            List<GalsaRoCusQD> processCQDList = new List<GalsaRoCusQD>();

            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
            // Any failure in this block is logged and returned to the caller as a server error.
            try
            {
                TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
                var transactionOptions = new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                };
                // The ambient transaction must flow across the await below, so
                // TransactionScopeAsyncFlowOption.Enabled is needed. Read-committed isolation
                // means each row read sees only committed data. If the scope outlives its
                // two-minute timeout, the transaction is aborted.
                using (var tranScope = new TransactionScope(transactionScopeOption, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        // The connection is opened inside the scope so that it enlists in the
                        // ambient transaction.
                        sqlConnection.Open();

                        var sql = @"EXEC DYM_GetCusQuotationDList @ConnectionID, @AcCusQuotationMID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", welroNiaConn.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                        // Both parameters are sent as DbType.String and are matched to the
                        // procedure's arguments by position in the EXEC text. An unknown
                        // AcCusQuotationMID is not rejected here; it simply gives whatever the
                        // procedure returns.
                        parameters.Add("@AcCusQuotationMID", request.AcCusQuotationMID, DbType.String);

                        var spResult = await sqlConnection.QueryAsync<GalsaRoCusQD>(sql, parameters, commandTimeout: 500);
                        // The identity projection only turns the Dapper result into a List; rows
                        // pass through unchanged and in procedure order.
                        processCQDList = spResult.Select(item =>
                        {
                            return item;
                        }).ToList();

                        sqlConnection.Close();
                        // Completing after the connection has closed still commits, because commit
                        // happens when the scope is disposed.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception innerEx)
            {
                // Log specific transaction errors.
                await _exceptionLogService.LogExceptionError("GetGalsaRoCusSODList", "Handle", JsonConvert.SerializeObject(innerEx), JsonConvert.SerializeObject(request));
                // The caller receives the raw exception message. The full exception and the
                // request are serialized to JSON for the log.
                return Envelope<GetGalsaRoCusQuotationDListResponse>.Result.ServerError(innerEx.Message, false);
            }

            GetGalsaRoCusQuotationDListResponse response = new GetGalsaRoCusQuotationDListResponse
            {
                CheckWelroNiaSetup = welroNiaConn,
                CusQDList = processCQDList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoCusQuotationDListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions outside the inner try, for example from CheckWelroNiaSetup, reach this
            // catch without being logged.
            return Envelope<GetGalsaRoCusQuotationDListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

public class GetGalsaRoCusQuotationDListQuery : IRequest<Envelope<GetGalsaRoCusQuotationDListResponse>>
{
	public string ConnectionID { get; set; }
	public string AcCusQuotationMID { get; set; }
}

public class GetGalsaRoCusQuotationDListResponse
{
	public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
	public DateTime SyncedDate { get; set; }
	
	public List<GalsaRoCusQD> CusQDList { get; set; } = new();
}

/// <summary>
/// Dapper fills this class by matching column names to property names. Properties without a
/// matching column keep their initial values, so ItemNo and the three quantities stay 0, and the
/// dates stay DateTime.MinValue.
/// </summary>
public class GalsaRoCusQD
{
	public string? AcCusQuotationMID { get; set; }
	public string? AcCusQuotationDID { get; set; }
	public string? AcLocationID { get; set; }
    public DateTime DocumentDate { get; set; }
	public DateTime DeliveryDate { get; set; }
	public string? AcStockID { get; set; }
	public string? AcStockUOMID { get; set; }
    public string? StockBarcode { get; set; }
	public int ItemNo { get; set; } = 0;
	public decimal ItemQuantity { get; set; } = 0;
    public decimal BalanceQuantity { get; set; } = 0;
    public decimal TotalMatchQuantity { get; set; } = 0;
    public string? StockDescription1 { get; set; }
}

/// <summary>
/// Each rule checks its own property, so a request missing both IDs gets two messages; Cascade Stop
/// applies only within each rule's chain.
/// </summary>
public class GetGalsaRoCusQuotationDListQueryValidator : AbstractValidator<GetGalsaRoCusQuotationDListQuery>
{
    public GetGalsaRoCusQuotationDListQueryValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        // NotEmpty fails on a null, empty or whitespace-only AcCusQuotationMID; the message
        // formats its resource with " MID".
        RuleFor(v => v.AcCusQuotationMID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SupPOrder, " MID")));
    }
}
#endregion
