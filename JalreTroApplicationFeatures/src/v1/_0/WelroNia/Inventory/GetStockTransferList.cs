/*
 * Loads one page of stock transfer headers for the current sync connection by running a stored
 * procedure through Dapper on the shared multi-tenant connection string. The handler first asks
 * IWelroNiaService whether the sync is set up and which connection is current, then loads every
 * user so each header's creator and modifier IDs can be turned into names. Each row is mapped with
 * StockTransferERP.MapFromEntity using an empty line list. The paging totals come from the first
 * returned row.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using Newtonsoft.Json;
using System.Data;
using System.Security.Claims;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Only failures inside the stored-procedure block are written to the exception log; the outer
/// catch returns a ServerError without logging.
/// </summary>
public class GetStockTransferListHandler : IRequestHandler<GetStockTransferListQuery, Envelope<GetStockTransferListResponse>>
{
    private IWelroNiaService _welroNiaService;
    private IApplicationDbContext _dbContext;
    private ExceptionLogService _exceptionLogService;
    private IConfiguration _configuration;

    public GetStockTransferListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<GetStockTransferListResponse>> Handle(GetStockTransferListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new();

        try
        {
            CheckWelroNiaSetupResponse checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

            // When the sync is not set up this still returns Ok, with an empty page, so callers
            // must read CheckWelroNiaSetup rather than rely on the status.
            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                return Envelope<GetStockTransferListResponse>.Result.Ok(new GetStockTransferListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                });
            }
            else if (!string.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetup.CurrentConnection == null)
            {
                // Unlike the single-transfer handler, an empty ConnectionID passes this check, and
                // with no current connection an empty @ConnectionID is sent to the procedure.
                return Envelope<GetStockTransferListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }

            // The user list is loaded once and reused for every row. If a row has a null CreatedBy
            // and at least one user exists, MapFromEntity throws, and the inner catch turns that
            // into a logged ServerError.
            List<ApplicationUser> dbUserList = await _dbContext.Users.ToListAsync();

            int totalItems = 0;
            int totalPages = 0;
            List<StockTransferERP> processStockTransferList = [];

            string? connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // If the query or mapping fails here, the error is logged and the handler returns a
            // ServerError carrying the exception message.
            try
            {
                using TransactionScope tranScope = new(TransactionScopeOption.Required, new TransactionOptions()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(2),
                }, TransactionScopeAsyncFlowOption.Enabled);

                // The connection opens inside the ambient ReadCommitted scope, which has a
                // two-minute timeout. Async flow is enabled so the scope stays ambient across the
                // await below.
                using (SqlConnection connection = new(connectionString))
                {
                    connection.Open();

                    // Parameters are passed by position, so their order here must match the
                    // procedure's parameter order.
                    string sql = "EXEC WelroNia_GetStockTransferList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationFromID, @LocationToID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                    DynamicParameters parameters = new();
                    parameters.Add("@PageNumber", request.PageNumber);
                    parameters.Add("@PagePerRow", request.RowsPerPage);
                    parameters.Add("@SearchText", request.SearchText ?? "");
                    // The resolved connection's ID is sent, not request.ConnectionID, and it
                    // becomes an empty string when no connection was resolved.
                    parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                    // The location filters may be null and are passed through unchanged.
                    parameters.Add("@LocationFromID", request.LocationFromID, DbType.String);
                    parameters.Add("@LocationToID", request.LocationToID, DbType.String);
                    parameters.Add("@SortBy", request.SortBy ?? "", DbType.String);
                    parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                    parameters.Add("@StartDate", request.StartDate);
                    parameters.Add("@EndDate", request.EndDate);

                    IEnumerable<AcWelroNiaStockTransferM> spResult = await connection.QueryAsync<AcWelroNiaStockTransferM>(sql: sql, param: parameters, commandTimeout: 500);

                    // Totals are read from the first row only. With no rows, both stay 0, and the
                    // page is returned with an empty item list.
                    totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                    totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                    // With an empty line list, StockTransferDList is always empty and
                    // IsTotalItemMatch is true only when TotalItem is 0. For example, a header
                    // with TotalItem 3 maps to false.
                    processStockTransferList = spResult.Select(item => StockTransferERP.MapFromEntity(item, [], dbUserList)).ToList();

                    connection.Close();
                }

                // This is reached only when the query and mapping succeed; otherwise the scope is
                // disposed without Complete, so its transaction is not committed.
                tranScope.Complete();
            }
            catch (Exception ex)
            {
                // The serialized exception and request are logged under the "GetStockTransferList"
                // label before the error message is returned.
                await _exceptionLogService.LogExceptionError("GetStockTransferList", nameof(Handle), JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetStockTransferListResponse>.Result.ServerError(ex.Message);
            }

            // CurrentPage and TotalRowsPerPage echo the request, while TotalPages and TotalRows
            // come from the procedure. SyncedDate is the UTC time this response was built.
            GetStockTransferListResponse response = new()
            {
                CheckWelroNiaSetup = checkWelroNiaSetup,
                StockTransferList = new PagedList<StockTransferERP>()
                {
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,
                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processStockTransferList,
                },
                SyncedDate = DateTime.UtcNow,
            };

            return Envelope<GetStockTransferListResponse>.Result.Ok(response);
        }
        catch (Exception exc)
        {
            // Failures from the setup check or the user load end here with their message and no
            // log entry.
            return Envelope<GetStockTransferListResponse>.Result.ServerError(exc.Message);
        }
    }
}

/// <summary>
/// The handler also reads PageNumber, RowsPerPage, SearchText and SortBy, which this query inherits
/// from FilterableQuery.
/// </summary>
public class GetStockTransferListQuery : FilterableQuery, IRequest<Envelope<GetStockTransferListResponse>>
{
    public string? ConnectionID { get; set; }
    public string? LocationFromID { get; set; }
    public string? LocationToID { get; set; }
    public int IsSyncedToGalsaRo { get; set; } = 0;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class GetStockTransferListResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    public DateTime SyncedDate { get; set; }
    public PagedList<StockTransferERP> StockTransferList { get; set; } = new PagedList<StockTransferERP>();
}

/// <summary>
/// Only the two dates are checked. NotEmpty on a DateTime rejects its default value, so an unset
/// date fails. ConnectionID has no rule here, unlike in the single-transfer validator.
/// </summary>
public class GetStockTransferListQueryValidator : AbstractValidator<GetStockTransferListQuery>
{
    public GetStockTransferListQueryValidator()
    {
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}
