/*
 * Answers a MediatR query for the lines of one supplier goods receive note, read from a shared SQL
 * Server database. The handler first asks IWelroNiaService whether the request's connection is set
 * up. It then runs DYM_GetSupGoodReceiveNoteDList through Dapper inside a read-committed
 * TransactionScope, keyed by the connection record's own ID and the note's MID. Rows map by column
 * name onto GalsaRoSupGReceiveND, which also builds a combined item and debitor string. A
 * FluentValidation validator requires both request IDs.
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

// GetGalsaRoSupGoodReceiveNoteDListQuery
public class GetGalsaRoSupGoodReceiveNoteDListQuery : IRequest<Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>>
{
    /// <summary>
    /// Used only to look up the setup; the stored procedure receives the connection record's
    /// AcWelroNiaConnectionID instead.
    /// </summary>
    public string ConnectionID { get; set; }

    public string AcSupGoodReceiveNoteMID { get; set; }
}


// GetGalsaRoSupGoodReceiveNoteDListHandler
public class GetGalsaRoSupGoodReceiveNoteDListHandler
    : IRequestHandler<GetGalsaRoSupGoodReceiveNoteDListQuery, Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>>
{

    IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoSupGoodReceiveNoteDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService,
        IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// Every outcome returns Ok except two: a missing connection record gives BadRequest, and an
    /// exception gives ServerError with the exception message. A failed
    /// query is logged before that ServerError is returned.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>> Handle(GetGalsaRoSupGoodReceiveNoteDListQuery request,
        System.Threading.CancellationToken cancellationToken)
    {
        ObjectHelper ObjectHelper = new ObjectHelper();
        try
        {
            //CheckWelroNiaSetupResponse
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // The setup check runs before the null-connection check, so an unset connection
            // returns Ok with an empty list even when CurrentConnection is null, and SyncedDate
            // keeps DateTime's default value.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.Ok(new GetGalsaRoSupGoodReceiveNoteDListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGReceiveNDList = new List<GalsaRoSupGReceiveND>()
                });
            }

            // Past this check CurrentConnection is non-null, which the @ConnectionID parameter
            // below relies on.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
                return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.BadRequest(
                    string.Format(AppResources.Item_NotFound, AppResources.WelroNia_DBConnection), false);

            //GetGalsaRoSupGReceiveNDList
            List<GalsaRoSupGReceiveND> processGReceiveNDList = new List<GalsaRoSupGReceiveND>();

            // Every request uses this one named connection string; only the parameters below
            // differ between requests.
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // With async flow enabled, the ambient transaction follows the await below. The
                // connection opened inside the scope enlists in it, and if anything throws before
                // Complete, disposal rolls the scope back. The scope's timeout is two minutes.
                using (var tranScope = new TransactionScope(scopeOption: TransactionScopeOption.Required,
                    transactionOptions: new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, asyncFlowOption: TransactionScopeAsyncFlowOption.Enabled))
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    string query = "EXEC DYM_GetSupGoodReceiveNoteDList @ConnectionID, @AcSupGoodReceiveNoteMID";
                    var parameters = new DynamicParameters();
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                    parameters.Add("@AcSupGoodReceiveNoteMID", request.AcSupGoodReceiveNoteMID, System.Data.DbType.String);

                    // commandTimeout is in seconds. Dapper fills each property whose name matches
                    // a result column, and properties with no matching column keep their initial
                    // values.
                    var processGReceiveND = await connection.QueryAsync<GalsaRoSupGReceiveND>(query, parameters, commandTimeout: 500);

                    // The identity Select followed by ToList copies the rows into a list while the
                    // connection is still open.
                    processGReceiveNDList = processGReceiveND.Select(
                        item => item
                    ).ToList();

                    connection.Close();
                    tranScope.Complete();
                }

            }
            catch (Exception e)
            {
                // The error is logged and returned as a ServerError, so the caller can tell a
                // failed query from one that found no lines.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupGReceiveNDList", "Handle", JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.ServerError(e.Message, false);
            }

            // SyncedDate is set in UTC when this response is built, after the query
            // succeeded.
            var response = new GetGalsaRoSupGoodReceiveNoteDListResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupGReceiveNDList = processGReceiveNDList,
                SyncedDate = DateTime.UtcNow
            };
            return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Failures outside the query block, such as one thrown by CheckWelroNiaSetup, return
            // ServerError without being logged.
            return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

#endregion

#region Response

//  GetGalsaRoSupGoodReceiveNoteDListResponse
public class GetGalsaRoSupGoodReceiveNoteDListResponse
{
    public Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    public List<GalsaRoSupGReceiveND> SupGReceiveNDList { get; set; } = new List<GalsaRoSupGReceiveND>();
}

public class GalsaRoSupGReceiveND
{
    public string AcSupGoodsReceiveNoteMID { get; set; }
    public string AcSupGoodsReceiveNoteDID { get; set; }
    public Int32 ItemNo { get; set; } = 0;
    public string AcLocationID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public string StockBarcode { get; set; }
    /// <summary>
    /// The literal's eight decimal places set the decimal's scale, so a quantity with no matching
    /// column stays 0.00000000 rather than plain 0.
    /// </summary>
    decimal itemQuantity = 0.00000000m;
    public decimal ItemQuantity { get { return itemQuantity; } set { itemQuantity = value; } }
    decimal purchaseQuantity = 0.00000000m;
    public decimal PurchaseQuantity { get { return purchaseQuantity; } set { purchaseQuantity = value; } }
    public string RefDocumentDNo { get; set; }
    public string AcSupplierID { get; set; }
    public string AcDebitorID { get; set; }
    public string AcItemID { get; set; }
    public string StockDescription1 { get; set; }
    /// <summary>
    /// Read by StockBarItemPrice to shorten the debitor part, and it stays 0 unless a column of
    /// this name is returned.
    /// </summary>
    public Int16 stockDepartmentCodeLength { get; set; } = 0;
    public string StockBarItemPrice
    {
        get
        {
            // AcDebitorID must be non-null when this is read. At eight or more characters, the
            // helper Right is called with 8 minus stockDepartmentCodeLength. A shorter ID is
            // left-padded with zeros to eight, so AcItemID "A1" with AcDebitorID "123" gives
            // "A1-00000123".
            return AcItemID + "-" + (AcDebitorID.Length >= 8 ? AcDebitorID.Right(8 - stockDepartmentCodeLength) : AcDebitorID.PadLeft(8, '0'));
        }
    }

    public string StockDocFormat { get; set; }
    public string BatchNumberString { get; set; }
    public string ItemContainerSerialNoString { get; set; }
}

#endregion

#region Validator

public class GetGalsaRoSupGoodReceiveNoteDListQueryValidator : AbstractValidator<GetGalsaRoSupGoodReceiveNoteDListQuery>
{
    public GetGalsaRoSupGoodReceiveNoteDListQueryValidator()
    {
        // Cascade Stop ends checks on a property at its first failing rule. NotEmpty rejects null,
        // empty and whitespace-only strings. The message nests the connection label, formatted
        // with " ID", inside the required-item text.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_ConnectionID, " ID")));

        // The note MID checked here is the only key the line procedure gets besides the
        // connection.
        RuleFor(v => v.AcSupGoodReceiveNoteMID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_GReceiveN, " MID")));
    }
}

#endregion
