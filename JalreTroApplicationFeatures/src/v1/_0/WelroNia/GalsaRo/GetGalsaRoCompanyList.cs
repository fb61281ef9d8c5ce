/*
 * Fetches the company list for one WelroNia connection from the shared database and wraps it in an
 * Envelope result. Handle first asks IWelroNiaService whether setup is enabled for the request's
 * ConnectionID. A disabled setup yields success with an empty list, and a setup without a current
 * connection yields a bad request. Otherwise the DYM_GetCompanyList stored procedure runs through
 * Dapper inside a read-committed transaction scope, and its rows come back with the setup result
 * and a UTC timestamp. The validator has a single rule, a non-empty ConnectionID.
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

#region GetGalsaRoCompanyList
public class GetGalsaRoCompanyListHandler : IRequestHandler<GetGalsaRoCompanyListQuery, Envelope<GetGalsaRoCompanyListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetGalsaRoCompanyListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<GetGalsaRoCompanyListResponse>> Handle(GetGalsaRoCompanyListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            // The setup check must come first, because its CurrentConnection supplies the ID
            // passed to the stored procedure. An exception here skips the exception log and goes
            // straight to the outer catch.
            CheckWelroNiaSetupResponse welroNiaConn = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID,
            });

            //Only run further step if the Company WelroNia Setup Enabled.
            if (!welroNiaConn.IsWelroNiaSetup)
            {
                // A disabled setup counts as success, not as an error. SyncedDate is never
                // assigned on this path, so callers get DateTime.MinValue; CompanyList is an empty
                // list rather than null.
                return Envelope<GetGalsaRoCompanyListResponse>.Result.Ok(new GetGalsaRoCompanyListResponse
                {
                    CheckWelroNiaSetup = welroNiaConn,
                    CompanyList = new List<GalsaRoCompany>()
                });
            }

            if (welroNiaConn.CurrentConnection == null)
                return Envelope<GetGalsaRoCompanyListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

            List<GalsaRoCompany> processCList = new List<GalsaRoCompany>();

            // The null-forgiving operator only silences the compiler; a missing connection string
            // is not checked here.
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
            // Query failures are logged and returned as a server error.
            try
            {
                TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
                var transactionOptions = new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2)
                };
                // Required joins an ambient transaction if there is one and otherwise starts one.
                // Async flow must be enabled because the query is awaited inside the scope;
                // without it the ambient transaction would not follow the continuation.
                using (var tranScope = new TransactionScope(transactionScopeOption, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        var sql = @"EXEC DYM_GetCompanyList @ConnectionID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", welroNiaConn.CurrentConnection.AcWelroNiaConnectionID, DbType.String);

                        // Dapper maps result columns to GalsaRoCompany properties by name. The
                        // command may run for up to 500 seconds, which is set separately from the
                        // scope's two-minute timeout.
                        var spResult = await sqlConnection.QueryAsync<GalsaRoCompany>(sql, parameters, commandTimeout: 500);
                        processCList = spResult.Select(item =>
                        {
                            return item;
                        }).ToList();

                        sqlConnection.Close();
                        // Complete marks the scope to commit when it is disposed. If anything
                        // throws before this line, disposing the scope rolls the transaction back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception innerEx)
            {
                // Log specific transaction errors.
                await _exceptionLogService.LogExceptionError("GetGalsaRoCompanyList", "Handle", JsonConvert.SerializeObject(innerEx), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoCompanyListResponse>.Result.ServerError(innerEx.Message, false);
            }

            // SyncedDate is taken in UTC, after the query has finished.
            GetGalsaRoCompanyListResponse response = new GetGalsaRoCompanyListResponse
            {
                CheckWelroNiaSetup = welroNiaConn,
                CompanyList = processCList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoCompanyListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Catches failures outside the inner block, such as those from the setup check. These
            // return a server error with the exception message but are not written to the
            // exception log.
            return Envelope<GetGalsaRoCompanyListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// ConnectionID only feeds the setup check; the stored procedure instead receives
/// AcWelroNiaConnectionID taken from the setup result.
/// </summary>
public class GetGalsaRoCompanyListQuery : IRequest<Envelope<GetGalsaRoCompanyListResponse>>
{
	public string ConnectionID { get; set; }
}

public class GetGalsaRoCompanyListResponse
{
	public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
	public DateTime SyncedDate { get; set; }
	
	public List<GalsaRoCompany> CompanyList { get; set; } = new();
}

public class GalsaRoCompany
{
    public string? AcCompanyID { get; set; }
	public string? AcCompanyName { get; set; }
}

public class GetGalsaRoCompanyListQueryValidator : AbstractValidator<GetGalsaRoCompanyListQuery>
{
    public GetGalsaRoCompanyListQueryValidator()
    {
        // NotEmpty rejects a ConnectionID that is null, empty or whitespace only.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
    }
}
#endregion
