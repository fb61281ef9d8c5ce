/*
 * Answers a MediatR query for supplier goods receive note headers, filtered by location, supplier
 * and optionally by stock department. The handler checks the connection's setup through
 * IWelroNiaService. It then runs DYM_GetSupGoodReceiveNoteMList with Dapper inside a
 * read-committed TransactionScope and maps each row to GalsaRoSupGReceiveNM. The response carries
 * the setup result, the list and a UTC SyncedDate, wrapped in an Envelope. Its validator requires
 * a connection ID and a location ID but not a supplier ID.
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
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;
using AppResources = JalreTro.AppResources.Resource;

#region Query

// GetGalsaRoSupGoodReceiveNoteMListQuery
public class GetGalsaRoSupGoodReceiveNoteMListQuery : IRequest<Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>>
{
    public string ConnectionID { get; set; }

    public string LocationID { get; set; }
    public string SupplierID { get; set; }
    /// <summary>
    /// When a request omits them, the flag is false and the department ID is an empty string, so
    /// both parameters are still sent with those values.
    /// </summary>
    public bool IsFilterStockDepartment { get; set; } = false;
    public string FilterStockDepartmentID { get; set; } = "";
}


// GetGalsaRoSupGoodReceiveNoteMListHandler
public class GetGalsaRoSupGoodReceiveNoteMListHandler
    : IRequestHandler<GetGalsaRoSupGoodReceiveNoteMListQuery, Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>>
{

    IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoSupGoodReceiveNoteMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService,
        IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// This follows the same flow as the line query. Not set up gives Ok with an empty list, a
    /// missing connection record gives BadRequest, and a failed query is logged and returns
    /// ServerError.
    /// </summary>
    public async Task<Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>> Handle(GetGalsaRoSupGoodReceiveNoteMListQuery request,
        System.Threading.CancellationToken cancellationToken)
    {
        ObjectHelper ObjectHelper = new ObjectHelper();
        try
        {
            //CheckWelroNiaSetupResponse
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // The setup check comes first, so an unset connection returns Ok with an empty list
            // before CurrentConnection is examined.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>.Result.Ok(new GetGalsaRoSupGoodReceiveNoteMListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGReceiveNMList = new List<GalsaRoSupGReceiveNM>()
                });
            }

            // Past this check CurrentConnection is non-null, which the @ConnectionID parameter
            // relies on.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
                return Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>.Result.BadRequest(
                    string.Format(AppResources.Item_NotFound, AppResources.WelroNia_DBConnection), false);

            //GetGalsaRoSupGReceiveNMList
            List<GalsaRoSupGReceiveNM> processGReceiveNMList = new List<GalsaRoSupGReceiveNM>();

            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // IsolationLevel is written in full because System.Data is also imported and
                // declares its own IsolationLevel, which would make the short name ambiguous.
                // Async flow lets the ambient transaction follow the await. The timeout is two
                // minutes.
                using (var tranScope = new TransactionScope(scopeOption: TransactionScopeOption.Required,
                    transactionOptions: new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, asyncFlowOption: TransactionScopeAsyncFlowOption.Enabled))
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The variables are passed by position, so their order in this text must
                    // follow the procedure's own parameter order.
                    string query = "EXEC DYM_GetSupGoodReceiveNoteMList @ConnectionID, @LocationID, @SupplierID, @IsFilterStockDepartment, @FilterStockDepartmentID";
                    var parameters = new DynamicParameters();
                    // The connection record's ID is sent, not request.ConnectionID.
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                    parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String);
                    // SupplierID has no validation rule, so it can reach the procedure as null or
                    // empty.
                    parameters.Add("@SupplierID", request.SupplierID, System.Data.DbType.String);
                    // The bool is sent as the single character 'Y' or 'N', typed as a string.
                    parameters.Add("@IsFilterStockDepartment", request.IsFilterStockDepartment ? 'Y' : 'N', dbType: DbType.String);
                    parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID, dbType: DbType.String);

                    // commandTimeout is in seconds. Properties of GalsaRoSupGReceiveNM are filled
                    // from result columns with matching names.
                    var processGReceiveNM = await connection.QueryAsync<GalsaRoSupGReceiveNM>(query, parameters, commandTimeout: 500);

                    // ToList copies the rows while the connection is still open.
                    processGReceiveNMList = processGReceiveNM.Select(
                        item => item
                    ).ToList();

                    connection.Close();
                    // Complete marks the scope to commit on disposal, and an exception before this
                    // point rolls it back instead.
                    tranScope.Complete();
                }

            }
            catch (Exception e)
            {
                // The error is logged, and a failed query returns ServerError.
                await _exceptionLogService.LogExceptionError("GetGalsaRoSupGReceiveNMList", "Handle", JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>.Result.ServerError(e.Message, false);
            }

            var response = new GetGalsaRoSupGoodReceiveNoteMListResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupGReceiveNMList = processGReceiveNMList,
                SyncedDate = DateTime.UtcNow
            };
            return Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Errors outside the query block, such as from CheckWelroNiaSetup, return ServerError
            // without being logged.
            return Envelope<GetGalsaRoSupGoodReceiveNoteMListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}
#endregion

#region Response

//  GetGalsaRoSupGoodReceiveNoteMListResponse
public class GetGalsaRoSupGoodReceiveNoteMListResponse
{
    public Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    public List<GalsaRoSupGReceiveNM> SupGReceiveNMList { get; set; } = new List<GalsaRoSupGReceiveNM>();
}

/// <summary>
/// One goods receive note header as returned by the procedure, and the response carries one entry
/// per row.
/// </summary>
public class GalsaRoSupGReceiveNM
{
    public string AcSupGoodsReceiveNoteMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string RefDocumentNo { get; set; }
    public string AcLocationID { get; set; }
    public string AcStockDepartmentID { get; set; }
    public string SupplierDONumber { get; set; }
    public string AcSupplierID { get; set; }
    public string AcSupplierName { get; set; }
    public string DocumentMID { get; set; }
}

#endregion

#region Validator

public class GetGalsaRoSupGoodReceiveNoteMListQueryValidator : AbstractValidator<GetGalsaRoSupGoodReceiveNoteMListQuery>
{
    public GetGalsaRoSupGoodReceiveNoteMListQueryValidator()
    {
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.WelroNia_ConnectionID, " ID")));

        // With no format arguments, string.Format passes the General_Location text through as the
        // label, provided that text has no format items.
        RuleFor(v => v.LocationID).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Item_IsRequired, string.Format(AppResources.General_Location)));
    }
}

#endregion
