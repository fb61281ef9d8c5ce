/*
 * Returns one page of supplier purchase request headers for a MediatR query. The handler checks
 * WelroNia setup through IWelroNiaService, then runs the WelroNia_GetPurchaseReqList stored
 * procedure with Dapper on a new SqlConnection inside its own TransactionScope, passing paging,
 * search, sort, location, sync and date filters. Each row is mapped with
 * SupPurchaseReqERP.MapFromEntity using an empty line list and the full user list, and the
 * TotalItems and TotalPages carried by the rows fill a PagedList. A validator requires both
 * StartDate and EndDate.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

using JalreTro.Application.Common.Helpers;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Checks the WelroNia setup first, then reads one page of requests through a stored procedure. If
/// the procedure fails, the error is logged and an empty page is still returned as Ok.
/// </summary>
public class GetSupPurchaseReqListHandler : IRequestHandler<GetSupPurchaseReqListQuery, Envelope<GetSupPurchaseReqListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetSupPurchaseReqListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;                
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<GetSupPurchaseReqListResponse>> Handle(GetSupPurchaseReqListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            var checkWelroNiaSetupCommand = new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID };
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCommand);
            // When WelroNia is not set up, the result is Ok rather than an error. Callers must
            // read CheckWelroNiaSetup to tell this apart from an empty list.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetSupPurchaseReqListResponse>.Result.Ok(new GetSupPurchaseReqListResponse { CheckWelroNiaSetup = checkWelroNiaSetupResponse });
            }
            else
            {
                // A missing current connection is an error only when a ConnectionID was supplied;
                // with an empty ConnectionID the procedure is called with an empty @ConnectionID.
                if (!string.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetSupPurchaseReqListResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
            }

            // Loaded once before the query so each mapped row can resolve creator and modifier
            // names without further reads.
            var dbUserList = await _dbContext.Users.ToListAsync();
            var totalItems = 0;
            var totalPages = 0;
            List<SupPurchaseReqERP> processSupPurchaseReqList = new List<SupPurchaseReqERP>();
            // The procedure runs on a connection opened from this connection string, not through
            // the EF context.
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // RequiresNew keeps this read out of any ambient transaction; ReadCommitted with a
                // two-minute timeout bounds the scope, and async flow lets the scope follow the
                // awaited query.
                var useDifferentTransactionScopeAndConnection = System.Transactions.TransactionScopeOption.RequiresNew;
                var transactionOption = new System.Transactions.TransactionOptions()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2),
                };
                using (var tranScope = new TransactionScope(useDifferentTransactionScopeAndConnection, transactionOption, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        //Search
                        var sql = "EXEC WelroNia_GetPurchaseReqList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                        var parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        // The resolved connection ID is sent, not request.ConnectionID; when there
                        // is no current connection an empty string goes to the procedure.
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", System.Data.DbType.String);
                        parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", System.Data.DbType.String);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);
                        // Dapper's commandTimeout is in seconds, so 500 is longer than the
                        // two-minute scope timeout.
                        var spResult = await connection.QueryAsync<AcWelroNiaSupPurchaseReqM>(new CommandDefinition(sql, parameters, commandTimeout: 500));
                        // Paging totals are read from the first row, so the procedure must put
                        // them on its rows; an empty result gives 0 items and 0 pages.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;
                        // An empty line list is passed, so SupPurchaseReqDList is empty and
                        // IsTotalItemMatch is true only for rows whose TotalItem is 0.
                        processSupPurchaseReqList = spResult.Select(item => SupPurchaseReqERP.MapFromEntity(item, new List<AcWelroNiaSupPurchaseReqD>(), dbUserList, false)).ToList();

                        connection.Close();
                        // Complete marks the scope as successful so that disposing it does not
                        // roll back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the procedure call is logged with the serialised exception and
                // request, then returned as ServerError, so no page is built.
                await _exceptionLogService.LogExceptionError("GetSupPurchaseReqList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetSupPurchaseReqListResponse>.Result.ServerError(ex.Message, false);
            }

            // CurrentPage and TotalRowsPerPage echo the request; only the two totals come from the
            // procedure. SyncedDate is the UTC time this response was built.
            var response = new GetSupPurchaseReqListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupPurchaseReqList = new PagedList<SupPurchaseReqERP>
                {
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,
                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processSupPurchaseReqList,
                },
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetSupPurchaseReqListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions from the setup check or the user read end here as a ServerError without
            // being logged.
            return Envelope<GetSupPurchaseReqListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// Paging, search text and sort come from FilterableQuery; LocationID is passed to the procedure as
/// given, null included.
/// </summary>
public class GetSupPurchaseReqListQuery : FilterableQuery, IRequest<Envelope<GetSupPurchaseReqListResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int IsSyncedToGalsaRo { get; set; } = 0;
}

public class GetSupPurchaseReqListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// Defaults to an empty page, so a response that sets only CheckWelroNiaSetup still has a
    /// non-null list.
    /// </summary>
    public PagedList<SupPurchaseReqERP> SupPurchaseReqList { get; set; } = new PagedList<SupPurchaseReqERP>();
    /// <summary>
    /// Set only on the successful path; the not-set-up response leaves it at default(DateTime).
    /// </summary>
    public DateTime SyncedDate { get; set; }
}


/// <summary>
/// NotEmpty on a DateTime rejects default(DateTime), so a request that omits either date fails
/// validation; Cascade Stop ends each rule chain at its first failure.
/// </summary>
public class GetSupPurchaseReqListQueryValidator : AbstractValidator<GetSupPurchaseReqListQuery>
{
    public GetSupPurchaseReqListQueryValidator()
    {
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop).NotEmpty()
            .WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.General_StartDate)));
        
        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop).NotEmpty()
            .WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.General_EndDate)));
    }
}
