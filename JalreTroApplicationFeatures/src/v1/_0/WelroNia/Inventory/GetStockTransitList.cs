/*
 * Handles a paged list of stock transit headers. It runs the same setup check as the
 * single-document query, then calls a stored procedure through Dapper on the shared tenant
 * connection string inside a read-committed transaction scope. Paging totals come from the first
 * returned row. Each row is mapped to StockTransitERP with no lines, and the results are wrapped
 * in a PagedList stamped with the current UTC time. Failures inside the query block are logged
 * before a ServerError is returned; the validator requires StartDate and EndDate.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /*** Request Model ***/
    public class GetStockTransitListQuery : FilterableQuery, IRequest<Envelope<GetStockTransitListResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationFromID { get; set; }
        public string LocationToID { get; set; }
        public string LocationTransitID { get; set; }
        /// <summary>
        /// Sent to the procedure as an int without translation.
        /// </summary>
        public int IsSyncedToGalsaRo { get; set; } = 0;
        /// <summary>
        /// The validator's NotEmpty rule rejects default(DateTime), so both dates must be supplied.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /*** Handler Class ***/
    public class GetStockTransitListHandler : IRequestHandler<GetStockTransitListQuery, Envelope<GetStockTransitListResponse>>
    {
        /// <summary>
        /// All four fields are set once in the constructor and read only by Handle.
        /// </summary>
        private readonly IWelroNiaService welroNiaService;
        private readonly IApplicationDbContext dbContext;
        private readonly ExceptionLogService exceptionLogService;
        private readonly IConfiguration configuration;
        public GetStockTransitListHandler(
            IWelroNiaService welroNiaService,
            IApplicationDbContext dbContext,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            this.welroNiaService = welroNiaService;
            this.dbContext = dbContext;
            this.exceptionLogService = exceptionLogService;
            this.configuration = configuration;
        }

        /// <summary>
        /// Steps run in order: setup check, user load, procedure call and mapping, then the paged
        /// response.
        /// </summary>
        public async Task<Envelope<GetStockTransitListResponse>> Handle(GetStockTransitListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper oh = new ObjectHelper();
            try
            {
                /* Get ERP Option */
                CheckWelroNiaSetupResponse csResult = await this.welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // When the mobile stock link is not set up, the response is Ok and carries only
                // the setup result. StockTransitList keeps its default empty PagedList, so callers
                // must check CheckWelroNiaSetup first.
                if (!csResult.IsWelroNiaSetup)
                {
                    /* Return Response */
                    return Envelope<GetStockTransitListResponse>.Result.Ok(new GetStockTransitListResponse
                    {
                        CheckWelroNiaSetup = csResult
                    });
                }
                else
                {
                    // The BadRequest applies only when an id was supplied. A blank id with no
                    // current connection goes on to list with an empty connection filter.
                    if (!string.IsNullOrEmpty(request.ConnectionID) && csResult.CurrentConnection == null)
                    {
                        return Envelope<GetStockTransitListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                    }
                }

                // Every user is loaded once, and this single list serves the name lookups for
                // every row mapped below.
                List<ApplicationUser> dbUserList = await this.dbContext.Users.ToListAsync();

                /* Get Stock Transit List */
                int totalItems = 0;
                // Stays 0 when the procedure returns no rows.
                int totalPages = 0;

                List<StockTransitERP> processStockTransitList = new List<StockTransitERP>();

                // Read by name from configuration; this query does not use the EF context's
                // connection.
                string? connectionString = this.configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // Any failure from here to the end of the query is logged. The handler then
                // returns a server error.
                try
                {
                    // Read-committed isolation with a one-minute scope timeout.
                    TransactionOptions options = new TransactionOptions()
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(1)
                    };

                    // TransactionScopeAsyncFlowOption.Enabled is needed because the query is
                    // awaited inside the scope; without it the ambient transaction does not flow
                    // across the await.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, options, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // Opening the connection inside the scope enlists it in the ambient
                        // transaction.
                        using (SqlConnection sqlCon = new SqlConnection(connectionString))
                        {
                            sqlCon.Open();

                            // EXEC passes the arguments by position, so their order must match the
                            // procedure's parameter order.
                            var sql = "EXEC WelroNia_GetStockTransitList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationFromID, @LocationToID, @LocationTransitID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";
                            DynamicParameters parameters = new DynamicParameters();

                            parameters.Add("@PageNumber", request.PageNumber);
                            // The query's RowsPerPage is sent under the procedure's @PagePerRow
                            // name.
                            parameters.Add("@PagePerRow", request.RowsPerPage);
                            // A null search text becomes "" rather than a database null.
                            parameters.Add("@SearchText", request.SearchText ?? "");
                            parameters.Add("@ConnectionID", csResult.CurrentConnection?.AcWelroNiaConnectionID ?? "", dbType: DbType.String);
                            // The location filters are passed as given, so a null reaches the
                            // procedure as a database null.
                            parameters.Add("@LocationFromID", request.LocationFromID, dbType: DbType.String);
                            parameters.Add("@LocationToID", request.LocationToID, dbType: DbType.String);
                            parameters.Add("@LocationTransitID", request.LocationTransitID, dbType: DbType.String);
                            parameters.Add("@SortBy", request.SortBy ?? "", dbType: DbType.String);
                            parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                            parameters.Add("@StartDate", request.StartDate);
                            parameters.Add("@EndDate", request.EndDate);

                            // Dapper's commandTimeout is in seconds.
                            IEnumerable<AcWelroNiaStockTransitM> spResult = await sqlCon.QueryAsync<AcWelroNiaStockTransitM>(sql, parameters, commandTimeout: 500);

                            // Only the first row is read for the totals, and no rows gives 0 for
                            // both.
                            totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                            totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                            processStockTransitList = spResult.Select(item =>
                                {
                                    // Each row gets an empty line list. As a result,
                                    // StockTransitDList is empty and IsTotalItemMatch is true only
                                    // for a header whose TotalItem is 0.
                                    return StockTransitERP.MapFromEntity(item, new List<AcWelroNiaStockTransitD>(), dbUserList);
                                }).ToList();

                            sqlCon.Close();
                            // Complete must be called before the scope is disposed, or disposal
                            // rolls the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Both the exception and the request are serialized for the log. Failures in
                    // the setup check or user load reach the outer catch instead and are not
                    // logged.
                    await this.exceptionLogService.LogExceptionError("GetStockTransitList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetStockTransitListResponse>.Result.ServerError(ex.Message, false);
                }

                /* Process Response */
                var response = new GetStockTransitListResponse()
                {
                    CheckWelroNiaSetup = csResult,
                    StockTransitList = new PagedList<StockTransitERP>()
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = processStockTransitList
                    },
                    SyncedDate = DateTime.UtcNow,
                };

                /* Return Response */
                return Envelope<GetStockTransitListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Returns only the message, with no logging, for failures outside the inner try
                // block.
                return Envelope<GetStockTransitListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /*** Response Model ***/
    public class GetStockTransitListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Left as an empty PagedList when setup is missing.
        /// </summary>
        public PagedList<StockTransitERP> StockTransitList { get; set; } = new PagedList<StockTransitERP>();
        /// <summary>
        /// Set to DateTime.UtcNow when a successful response is built; it stays default on the
        /// not-set-up path.
        /// </summary>
        public DateTime SyncedDate { get; set; }
    }

    public class GetStockTransitListQueryValidator : AbstractValidator<GetStockTransitListQuery>
    {
        public GetStockTransitListQueryValidator()
        {
            // StartDate and EndDate are required, but no rule checks that the start date comes
            // before the end date.
            RuleFor(v => v.StartDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

            RuleFor(v => v.EndDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
}
