/*
 * Lists the customer quotation headers for one customer under a WelroNia connection. Handle checks
 * the WelroNia setup for the request's ConnectionID through IWelroNiaService, and returns an empty
 * success when setup is off or a bad request when there is no current connection. With a
 * connection, it calls the DYM_GetCusQuotationMList stored procedure through Dapper on the shared
 * database, passing the connection's AcWelroNiaConnectionID and the request's CustomerID. The call
 * runs inside a read-committed transaction scope. The headers are returned together with the setup
 * result and the UTC time of the read.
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

#region GetGalsaRoCusQuotationMList
public class GetGalsaRoCusQuotationMListHandler : IRequestHandler<GetGalsaRoCusQuotationMListQuery, Envelope<GetGalsaRoCusQuotationMListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoCusQuotationMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    /// <summary>
    /// The setup check, the connection check and the query must run in this order, since each later
    /// step depends on values from the earlier one.
    /// </summary>
    public async Task<Envelope<GetGalsaRoCusQuotationMListResponse>> Handle(GetGalsaRoCusQuotationMListQuery request, CancellationToken cancellationToken)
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
                // Returning Ok with an empty CusQMList lets callers treat a disabled setup as "no
                // quotations" unless they inspect CheckWelroNiaSetup.
                return Envelope<GetGalsaRoCusQuotationMListResponse>.Result.Ok(new GetGalsaRoCusQuotationMListResponse
                {
                    CheckWelroNiaSetup = welroNiaConn,
                    CusQMList = new List<GalsaRoCusQM>()
                });
            }

            // A connection must exist to supply AcWelroNiaConnectionID. If it is missing, the
            // result is a bad request rather than a server error.
            if (welroNiaConn.CurrentConnection == null)
                return Envelope<GetGalsaRoCusQuotationMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

            List<GalsaRoCusQM> processCQMList = new List<GalsaRoCusQM>();

            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
            // Exceptions from the query are logged here and not rethrown. The handler then returns
            // a server error with the exception message.
            try
            {
                TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
                var transactionOptions = new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                };
                // Required reuses any ambient transaction already open on this flow. With async
                // flow enabled, the transaction stays ambient across the awaited query. If the
                // two-minute timeout expires before the scope is disposed, the transaction is
                // aborted.
                using (var tranScope = new TransactionScope(transactionScopeOption, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        // Open is synchronous and happens inside the scope, which is what enlists
                        // the connection in the transaction.
                        sqlConnection.Open();

                        var sql = @"EXEC DYM_GetCusQuotationMList @ConnectionID, @CustomerID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", welroNiaConn.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                        // CustomerID is sent as a string exactly as received; beyond the
                        // validator's non-empty rule, no trimming or format check happens here.
                        parameters.Add("@CustomerID", request.CustomerID, DbType.String);

                        // The 500-second commandTimeout limits only this command, while the
                        // enclosing transaction keeps its own two-minute limit.
                        var spResult = await sqlConnection.QueryAsync<GalsaRoCusQM>(sql, parameters, commandTimeout: 500);
                        processCQMList = spResult.Select(item =>
                        {
                            return item;
                        }).ToList();

                        sqlConnection.Close();
                        // Complete must be the last step inside the scope. An exception thrown
                        // earlier leaves the scope uncompleted, so disposal rolls back before
                        // control reaches the catch.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception innerEx)
            {
                // Log specific transaction errors.
                await _exceptionLogService.LogExceptionError("GetGalsaRoCusSOMList", "Handle", JsonConvert.SerializeObject(innerEx), JsonConvert.SerializeObject(request));
                // The request is serialized with the exception, so the logged entry includes the
                // ConnectionID and CustomerID that were sent.
                return Envelope<GetGalsaRoCusQuotationMListResponse>.Result.ServerError(innerEx.Message, false);
            }

            // SyncedDate uses UTC time, so consumers must convert it for local display.
            GetGalsaRoCusQuotationMListResponse response = new GetGalsaRoCusQuotationMListResponse
            {
                CheckWelroNiaSetup = welroNiaConn,
                CusQMList = processCQMList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoCusQuotationMListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // This catch covers failures outside the database block and returns their message as a
            // server error without logging.
            return Envelope<GetGalsaRoCusQuotationMListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

public class GetGalsaRoCusQuotationMListQuery : IRequest<Envelope<GetGalsaRoCusQuotationMListResponse>>
{
	public string ConnectionID { get; set; }
	public string CustomerID { get; set; }
}

public class GetGalsaRoCusQuotationMListResponse
{
	public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
	public DateTime SyncedDate { get; set; }
	
	public List<GalsaRoCusQM> CusQMList { get; set; } = new();
}

/// <summary>
/// One header row per quotation, filled by Dapper by matching column names. A NULL string column
/// becomes null, and a missing DocumentDate column leaves DateTime.MinValue.
/// </summary>
public class GalsaRoCusQM
{
    public string? AcCusQuotationMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string? RefDocumentNo { get; set; }
	public string? AcCustomerID { get; set; }
	public string? AcLocationID { get; set; }
	public string? DocumentMID { get; set; }
}

public class GetGalsaRoCusQuotationMListQueryValidator : AbstractValidator<GetGalsaRoCusQuotationMListQuery>
{
    public GetGalsaRoCusQuotationMListQueryValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        // CustomerID is validated independently of ConnectionID. NotEmpty rejects null, empty and
        // whitespace-only values.
        RuleFor(v => v.CustomerID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Customer)));
    }
}
#endregion
