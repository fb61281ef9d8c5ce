/*
 * Returns one page of stock adjustment headers for a connection, as filtered and sorted by the
 * stored procedure WelroNia_GetStockAdjustmentList. It runs the same setup check as the
 * single-document query and loads all users. It then runs the procedure through Dapper on a new
 * SqlConnection inside a ReadCommitted TransactionScope, reads the paging totals from the first
 * row, and maps each row through StockAdjustmentERP.MapFromEntity with no lines. Errors in the
 * database step are logged through ExceptionLogService before a ServerError is returned. The
 * validator requires StartDate and EndDate.
 */
using FluentValidation;
using MediatR;
using Newtonsoft.Json;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;
using JalreTro.Domain.Entities.Identity;
using Microsoft.Data.SqlClient;
using System.Transactions;
using System.Data;
using Dapper;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class GetStockAdjustmentListHandler : IRequestHandler<GetStockAdjustmentListQuery, Envelope<GetStockAdjustmentListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly IApplicationDbContext _dbContext;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetStockAdjustmentListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetStockAdjustmentListResponse>> Handle(GetStockAdjustmentListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();

            try
            {
                // PreProcess: check WelroNia setup --------------------------------------------------------------------
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetStockAdjustmentListResponse>.Result.Ok(new GetStockAdjustmentListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse
                    });
                }

                // Unlike the single-document handler, a missing connection is an error only when
                // the caller named one. With an empty ConnectionID the query goes on, and the
                // procedure receives "" as @ConnectionID.
                if (!String.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetStockAdjustmentListResponse>.Result.BadRequest(String.Format(JalreTro.AppResources.Resource.Item_NotFound, JalreTro.AppResources.Resource.WelroNia_DBConnection), false);
                }
                // Process ---------------------------------------------------------------------------------------------
                List<StockAdjustmentERP> processStockAdjustmentList = new List<StockAdjustmentERP>();
                List<ApplicationUser> dbUserList = await _dbContext.Users
                    .ToListAsync();

                // Both totals stay 0 when the procedure returns no rows, so an empty page reports
                // TotalRows 0 and TotalPages 0.
                int totalItems = 0, totalPages = 0;
                // Dapper reads the database named by this connection string directly, outside
                // _dbContext and its change tracking.
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // ReadCommitted with a two-minute timeout; async flow is enabled so that the
                    // ambient transaction follows the await on QueryAsync. The scope is disposed
                    // when the try block ends, and without Complete it rolls back.
                    using var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    }, TransactionScopeAsyncFlowOption.Enabled);
                    
                    using (var sqlConnection = new SqlConnection(connectionString)) // Must use SqlConnection from Microsoft.Data.SqlClient NuGet
                    {
                        sqlConnection.Open();

                        string sql = "EXEC WelroNia_GetStockAdjustmentList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                        DynamicParameters parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                        parameters.Add("@LocationID", request.LocationID, DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", DbType.String);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        // Must use Dapper NuGet
                        IEnumerable<AcWelroNiaStockAdjustmentM> spResult = await sqlConnection.QueryAsync<AcWelroNiaStockAdjustmentM>(sql, parameters, commandTimeout: 500);
                        // Totals come from the TotalItems and TotalPages columns of the first row
                        // only; rows after it are used just for their document fields.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                        // Each row is mapped with an empty line list, so in list results
                        // IsTotalItemMatch is true only when TotalItem is 0.
                        // IsEnableStockDepartmentControl stays false because the default argument
                        // is used.
                        processStockAdjustmentList = spResult.Select(item =>
                        {
                            return StockAdjustmentERP.MapFromEntity(item, new List<AcWelroNiaStockAdjustmentD>(), dbUserList);
                        }).ToList();

                        sqlConnection.Close();

                        // Mark the transaction as complete
                        tranScope.Complete();
                    }
                }
                catch (Exception ex)
                {
                    // The whole exception and the request are serialized to JSON for the log
                    // before the message is returned; failures outside this inner try reach the
                    // outer catch, which returns the ServerError without this log call.
                    await _exceptionLogService.LogExceptionError("GetStockAdjustmentList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetStockAdjustmentListResponse>.Result.ServerError(ex.Message, false);
                }

                // CurrentPage and TotalRowsPerPage echo the request rather than anything the
                // procedure returns, and SyncedDate is the UTC time at which the response is
                // built.
                GetStockAdjustmentListResponse response = new GetStockAdjustmentListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockAdjustmentList = new PagedList<StockAdjustmentERP>()
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = processStockAdjustmentList
                    },
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetStockAdjustmentListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetStockAdjustmentListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// PageNumber, RowsPerPage, SearchText and SortBy come from FilterableQuery; a null SearchText
    /// or SortBy is sent as an empty string, while LocationID is sent as is, null included.
    /// </summary>
    public class GetStockAdjustmentListQuery : FilterableQuery, IRequest<Envelope<GetStockAdjustmentListResponse>>
    {
        public string ConnectionID { get; set; }

        public string? LocationID { get; set; }

        public int IsSyncedToGalsaRo { get; set; } = 0;

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    public class GetStockAdjustmentListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        public DateTime SyncedDate { get; set; }

        public PagedList<StockAdjustmentERP> StockAdjustmentList { get; set; } = new PagedList<StockAdjustmentERP>();
    }

    /// <summary>
    /// NotEmpty on a DateTime fails for default(DateTime), so a request that omits either date is
    /// rejected; Cascade Stop ends each rule at its first failure.
    /// </summary>
    public class GetStockAdjustmentListQueryValidator : AbstractValidator<GetStockAdjustmentListQuery>
    {
        public GetStockAdjustmentListQueryValidator()
        {
            RuleFor(v => v.StartDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(JalreTro.AppResources.Resource.General_StartDate)));

            RuleFor(v => v.EndDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(JalreTro.AppResources.Resource.General_EndDate)));
        }
    }
}
