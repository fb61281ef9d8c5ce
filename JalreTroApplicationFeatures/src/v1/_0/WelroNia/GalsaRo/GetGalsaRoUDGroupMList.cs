/*
 * Serves the stock UD group M list for one group number through MediatR. The validator requires a
 * connection ID and a group number. The handler then asks IWelroNiaService whether the integration
 * is set up, resolves the current connection, and runs a stored procedure on the configured shared
 * database with Dapper. The rows are returned in an Envelope together with the setup check, the
 * group number and a UTC sync time. Database errors are logged through ExceptionLogService and
 * answered as ServerError; other failures are also answered as ServerError but are not logged.
 */
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Newtonsoft.Json;
using Dapper;
using JalreTro.Application.Common.Contracts.Application;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoUDGroupMListQueryValidator : AbstractValidator<GetGalsaRoUDGroupMListQuery>
    {
        public GetGalsaRoUDGroupMListQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            // GroupNumber is an int, so NotEmpty rejects only 0. Because the query defaults it to
            // 1, only an explicit 0 fails, and negative numbers pass.
            RuleFor(v => v.GroupNumber)
                .Cascade(CascadeMode.Stop).NotEmpty()
                    .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_UDGroupNumber)));
        }
    }

    public class GetGalsaRoUDGroupMListHandler : IRequestHandler<GetGalsaRoUDGroupMListQuery, Envelope<GetGalsaRoUDGroupMListResponse>>
    {
        /// <summary>
        /// These collaborators come from dependency injection, and the configuration supplies the
        /// database connection string.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        public GetGalsaRoUDGroupMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// An unset integration answers Ok with an empty list, so callers must read
        /// CheckWelroNiaSetup rather than treat empty as "no groups".
        /// </summary>
        public async Task<Envelope<GetGalsaRoUDGroupMListResponse>> Handle(GetGalsaRoUDGroupMListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetGalsaRoUDGroupMListResponse>.Result.Ok(new GetGalsaRoUDGroupMListResponse() { CheckWelroNiaSetup = checkWelroNiaSetup, UDGroupMList = new() });
                }
                // Setup can be reported while no current connection is resolved. That case answers
                // BadRequest, because the stored procedure needs the connection's
                // AcWelroNiaConnectionID.
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoUDGroupMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                var processUDGMList = new List<GalsaRoUDGroupM>();
                string? dbConnStr = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // The value 1 cast to TransactionScopeOption is RequiresNew, so the read runs
                    // in its own transaction at ReadCommitted with a two-minute timeout, separate
                    // from any ambient one.
                    int TransactionScopeOption = 1;
                    // Async flow is enabled because the scope spans the await on QueryAsync.
                    // Without it, disposing the scope after resuming on another thread would
                    // throw.
                    using (TransactionScope tranScope = new TransactionScope((TransactionScopeOption)TransactionScopeOption, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlCon = new SqlConnection(dbConnStr))
                        {
                            // The connection is opened inside the scope so that it enlists in the
                            // scope's transaction.
                            sqlCon.Open();
                            string sql = "EXEC DYM_GetStockUDGroupMList @ConnectionID, @GroupNumber";
                            var paraC = new DynamicParameters();
                            // The procedure gets the connection's AcWelroNiaConnectionID, not the
                            // ConnectionID sent in the request.
                            paraC.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            paraC.Add("@GroupNumber", request.GroupNumber);
                            // Dapper maps each row to GalsaRoUDGroupM by column name. The null
                            // argument means no explicit transaction is passed, and 500 is the
                            // command timeout in seconds.
                            var spResult = await sqlCon.QueryAsync<GalsaRoUDGroupM>(sql, paraC, null, 500);
                            // The projection returns each item unchanged, so this step only
                            // materializes the rows into a List.
                            processUDGMList = spResult.Select(item =>
                            {
                                return item;
                            }).ToList();

                            sqlCon.Close();
                            // Complete marks the transaction to commit when the scope is disposed;
                            // without it, the scope rolls back on dispose.
                            tranScope.Complete();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The log name carries the group number, e.g. group 2 logs as
                    // "GetGalsaRoUDGroup2MList". The error is not rethrown; the handler answers
                    // ServerError.
                    await _exceptionLogService.LogExceptionError($"GetGalsaRoUDGroup{request.GroupNumber}MList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoUDGroupMListResponse>.Result.ServerError(ex.Message);

                }
                // SyncedDate is the UTC time this response is built.
                var response = new GetGalsaRoUDGroupMListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    UDGroupMList = processUDGMList,
                    SyncedDate = DateTime.UtcNow,
                    GroupNumber = request.GroupNumber
                };
                return Envelope<GetGalsaRoUDGroupMListResponse>.Result.Ok(response);

            }
            catch (Exception ex)
            {
                // This outer catch covers the setup check and any code outside the database block.
                // These failures become ServerError without being logged.
                return Envelope<GetGalsaRoUDGroupMListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// GroupNumber defaults to 1 when the caller omits it. It is passed to the procedure and echoed
    /// back in the response.
    /// </summary>
    public class GetGalsaRoUDGroupMListQuery : IRequest<Envelope<GetGalsaRoUDGroupMListResponse>>
    {
        public string ConnectionID { get; set; }

        public int GroupNumber { get; set; } = 1;
    }

    public class GetGalsaRoUDGroupMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        public DateTime SyncedDate { get; set; }

        /// <summary>
        /// The list starts empty, so a response built without rows holds an empty list rather than
        /// null.
        /// </summary>
        public List<GalsaRoUDGroupM> UDGroupMList { get; set; } = new();

        public int GroupNumber { get; set; } = 1;
    }

    /// <summary>
    /// Dapper fills this row shape from the procedure's AcStockUDGroupID and AcStockUDGroupDesc
    /// columns, and either value may be null.
    /// </summary>
    public class GalsaRoUDGroupM
    {
        public string? AcStockUDGroupID { get; set; }
        public string? AcStockUDGroupDesc { get; set; }
    }
}
