/*
 * Answers a MediatR query for the lines of a supplier goods receive record, matched against a
 * purchase order, from the shared SQL Server database. After IWelroNiaService confirms the
 * connection's setup, DYM_GetSupGoodReceiveRecordDList runs through Dapper inside a read-committed
 * TransactionScope. It is keyed by the connection record's ID, the record MID and the purchase
 * order MID. Each row maps to GalsaRoSupGReceiveRD with quantities and unit price. The validator
 * requires all three request IDs.
 */
using FluentValidation;
using System;
using JalreTro.Application.Common.Contracts;
using JalreTro.Application.Common.Contracts.Application;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
using AppResources = JalreTro.AppResources.Resource;

#region Query

// GetGalsaRoSupGoodReceiveRecordDListQuery
public class GetGalsaRoSupGoodReceiveRecordDListQuery : IRequest<Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>>
{
    /// <summary>
    /// Used only for the setup lookup; the procedure receives the connection record's
    /// AcWelroNiaConnectionID.
    /// </summary>
    public string ConnectionID { get; set; }

    /// <summary>
    /// Both MIDs are required by the validator and sent unchanged to the procedure.
    /// </summary>
    public string AcSupGoodReceiveRecordMID { get; set; }
    public string AcSupPurchaseOrderMID { get; set; }
}


// GetGalsaRoSupGoodReceiveRecordDListHandler
public class GetGalsaRoSupGoodReceiveRecordDListHandler
    : IRequestHandler<GetGalsaRoSupGoodReceiveRecordDListQuery, Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>>
{

    IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoSupGoodReceiveRecordDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService,
        IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Not set up gives Ok with an empty list, and a missing connection record gives BadRequest. A
    /// failed query is logged and gives ServerError, and any other exception gives ServerError with
    /// its message.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>> Handle(GetGalsaRoSupGoodReceiveRecordDListQuery request,
        System.Threading.CancellationToken cancellationToken)
    {
        ObjectHelper ObjectHelper = new ObjectHelper();
        try
        {
            //CheckWelroNiaSetupResponse
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // A missing setup is reported through CheckWelroNiaSetup, not as an error, and
            // SyncedDate stays at its default.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>.Result.Ok(new GetGalsaRoSupGoodReceiveRecordDListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGReceiveRDList = new List<GalsaRoSupGReceiveRD>()
                });
            }

            // Reached only when setup succeeded, and it guarantees CurrentConnection is non-null
            // for the parameter list below.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
                return Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>.Result.BadRequest(
                    string.Format(AppResources.Item_NotFound, AppResources.WelroNia_DBConnection), false);

            //GetGalsaRoSupGReceiveRDList
            List<GalsaRoSupGReceiveRD> processGReceiveRDList = new List<GalsaRoSupGReceiveRD>();

            // Every request reads through this one named connection string, and only the
            // parameters vary.
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // The scope allows five minutes here, while the two note queries allow two. Async
                // flow keeps the ambient transaction across the await, and the connection opened
                // inside enlists in it.
                using (var tranScope = new TransactionScope(scopeOption: TransactionScopeOption.Required,
                    transactionOptions: new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(5) }, asyncFlowOption: TransactionScopeAsyncFlowOption.Enabled))
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The variables are passed by position, so their order must match the
                    // procedure's parameter order.
                    string query = "EXEC DYM_GetSupGoodReceiveRecordDList @ConnectionID, @AcSupGoodReceiveRecordMID, @AcSupPurchaseOrderMID";
                    var parameters = new DynamicParameters();
                    // The connection record's ID goes to the procedure, not request.ConnectionID.
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                    parameters.Add("@AcSupGoodReceiveRecordMID", request.AcSupGoodReceiveRecordMID, System.Data.DbType.String);
                    parameters.Add("@AcSupPurchaseOrderMID", request.AcSupPurchaseOrderMID, System.Data.DbType.String);

                    // commandTimeout is in seconds. Dapper fills GalsaRoSupGReceiveRD properties
                    // whose names match the result columns.
                    var processGReceiveRD = await connection.QueryAsync<GalsaRoSupGReceiveRD>(query, parameters, commandTimeout: 500);

                    // The identity Select plus ToList copies the rows before the connection
                    // closes.
                    processGReceiveRDList = processGReceiveRD.Select(
                        item => item
                    ).ToList();

                    connection.Close();
                    // Completing the scope lets it commit on disposal, and an exception before
                    // this point rolls it back.
                    tranScope.Complete();
                }

            }
            catch (Exception e)
            {
                // The error is logged and reported to the caller as ServerError, so it is not
                // mistaken for a record with no lines.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupGReceiveRDList", "Handle", JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>.Result.ServerError(e.Message, false);
            }

            // SyncedDate is taken in UTC only after the query has succeeded.
            var response = new GetGalsaRoSupGoodReceiveRecordDListResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupGReceiveRDList = processGReceiveRDList,
                SyncedDate = DateTime.UtcNow
            };
            return Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions outside the query block, such as one from CheckWelroNiaSetup, return
            // ServerError without a log entry.
            return Envelope<GetGalsaRoSupGoodReceiveRecordDListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

#endregion

#region Response

//  GetGalsaRoSupGoodReceiveRecordDListResponse
public class GetGalsaRoSupGoodReceiveRecordDListResponse
{
    public Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    public List<GalsaRoSupGReceiveRD> SupGReceiveRDList { get; set; } = new List<GalsaRoSupGReceiveRD>();
}

/// <summary>
/// One record line as returned by the procedure. Properties without a matching column keep their
/// initial values.
/// </summary>
public class GalsaRoSupGReceiveRD
{
    public string AcSupGoodsReceiveRecordMID { get; set; }
    public string AcSupPurchaseOrderMID { get; set; }
    public Int32 ItemNo { get; set; } = 0;
    public string AcLocationID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public string StockBarcode { get; set; }
    /// <summary>
    /// This and the following quantity and price fields start at 0 with a scale of eight, so an
    /// unfilled value reads 0.00000000.
    /// </summary>
    decimal itemQuantity = 0.00000000m;
    public decimal ItemQuantity { get { return itemQuantity; } set { itemQuantity = value; } }
    decimal balanceQuantity = 0.00000000m;
    public decimal BalanceQuantity { get { return balanceQuantity; } set { balanceQuantity = value; } }
    decimal totalMatchQuantity = 0.00000000m;
    public decimal TotalMatchQuantity { get { return totalMatchQuantity; } set { totalMatchQuantity = value; } }
    decimal unitPrice = 0.00000000m;
    public decimal UnitPrice { get { return unitPrice; } set { unitPrice = value; } }
    public string StockDescription1 { get; set; }
}

#endregion

#region Validator

public class GetGalsaRoSupGoodReceiveRecordDListQueryValidator : AbstractValidator<GetGalsaRoSupGoodReceiveRecordDListQuery>
{
    public GetGalsaRoSupGoodReceiveRecordDListQueryValidator()
    {
        // Cascade Stop applies per property, so each of the three rules is checked independently
        // and all three failures can be reported together. NotEmpty rejects null, empty and
        // whitespace-only strings.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_ConnectionID, " ID")));

        // The record MID label is formatted with " MID" and placed inside the required-item
        // message.
        RuleFor(v => v.AcSupGoodReceiveRecordMID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_GReceiveR, " MID")));

        // A purchase order MID is required, so a record line can't be fetched without one.
        RuleFor(v => v.AcSupPurchaseOrderMID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_PurchaseOrder, " MID")));
    }
}

#endregion
