/*
 * Returns one page of supplier goods receive note headers for a date range, optionally narrowed by
 * connection, location, search text and sync state. After the WelroNia setup check and a load of
 * all users, it runs the stored procedure WelroNia_GetGoodsReceiveNoteList through Dapper on the
 * shared connection string, inside a read-committed transaction scope. Paging totals come from the
 * first returned row. Each row is mapped by SupGoodsReceiveNoteERP.MapFromEntity without detail
 * lines, and the page is wrapped in a PagedList stamped with the current UTC time.
 */
using Dapper;
using FluentFTP;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// PageNumber, RowsPerPage, SearchText and SortBy come from FilterableQuery and are passed to the
/// procedure along with the fields below.
/// </summary>
public class GetSupGoodsReceiveNoteListQuery : FilterableQuery, IRequest<Envelope<GetSupGoodsReceiveNoteListResponse>>
{
    /// <summary>
    /// Both may stay null. ConnectionID goes only to the setup check, and a null LocationID reaches
    /// the procedure as a database null.
    /// </summary>
    public string? ConnectionID { get; set; } = null;
    public string? LocationID { get; set; } = null;
    public int IsSyncedToGalsaRo { get; set; } = 0;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class GetSupGoodsReceiveNoteListResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    public PagedList<SupGoodsReceiveNoteERP> SupGoodsReceiveNoteList { get; set; } = new PagedList<SupGoodsReceiveNoteERP>();
    /// <summary>
    /// Set to DateTime.UtcNow when the page is built, and left at its default on the not-set-up
    /// path.
    /// </summary>
    public DateTime SyncedDate { get; set; }
}

public class GetSupGoodsReceiveNoteListQueryValidator : AbstractValidator<GetSupGoodsReceiveNoteListQuery>
{
    /// <summary>
    /// NotEmpty on a DateTime rejects default(DateTime), so both dates must be supplied. Their
    /// order relative to each other is not checked.
    /// </summary>
    public GetSupGoodsReceiveNoteListQueryValidator()
    {
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));
        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}

public class GetSupGoodsReceiveNoteListHandler : IRequestHandler<GetSupGoodsReceiveNoteListQuery, Envelope<GetSupGoodsReceiveNoteListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetSupGoodsReceiveNoteListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    public async Task<Envelope<GetSupGoodsReceiveNoteListResponse>> Handle(GetSupGoodsReceiveNoteListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new();

        try
        {
            CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

            // When the stock link is not set up the result is still Ok and holds only the setup
            // status, so callers must inspect CheckWelroNiaSetup.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetSupGoodsReceiveNoteListResponse>.Result.Ok(new GetSupGoodsReceiveNoteListResponse() { CheckWelroNiaSetup = checkWelroNiaSetupResponse });
            }
            // A ConnectionID that resolves to no connection is rejected. An empty one is allowed
            // and may leave CurrentConnection null, which becomes "" for @ConnectionID below.
            if (!String.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetSupGoodsReceiveNoteListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
            }

            List<ApplicationUser> dbUserList = await _dbContext.Users.ToListAsync();

            int totalItems = 0;
            int totalPages = 0;

            List<SupGoodsReceiveNoteERP> processSupGoodsReceiveNoteList = new List<SupGoodsReceiveNoteERP>();
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // A failure in this block is logged and returned as a server error.
            try
            {
                // Async flow is enabled because QueryAsync is awaited inside the scope. Without
                // it, the ambient transaction would not follow the continuation after the await.
                using (var tranScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        // Opening the connection inside the scope enlists it in the ambient
                        // transaction.
                        connection.Open();
                        // EXEC passes the arguments by position, so their order here must match
                        // the procedure's parameter order.
                        var sql = "EXEC WelroNia_GetGoodsReceiveNoteList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";
                        var parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        // A null search text is sent as an empty string rather than a database
                        // null.
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        // With no current connection, an empty string is sent.
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", dbType: DbType.String);
                        parameters.Add("@LocationID", request.LocationID, dbType: DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", dbType: DbType.String);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        // The command may run for 500 seconds, while the enclosing scope times out
                        // after two minutes.
                        IEnumerable<AcWelroNiaSupGoodsReceiveNoteM> spResult = await connection.QueryAsync<AcWelroNiaSupGoodsReceiveNoteM>(sql, parameters, commandTimeout: 500);

                        // With no rows returned, both totals stay 0.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;
                        // The empty detail list means no lines, and IsTotalItemMatch is true only
                        // when TotalItem is 0. Stock department control keeps its false default
                        // here.
                        processSupGoodsReceiveNoteList = spResult.Select(item => SupGoodsReceiveNoteERP.MapFromEntity(item, new List<Domain.Entities.WelroNia.AcWelroNiaSupGoodsReceiveNoteD>(), dbUserList)).ToList();

                        connection.Close();
                        // Marks the scope as successful; disposing it without this call would roll
                        // the transaction back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the exception and the request are serialized to JSON for the log entry.
                await _exceptionLogService.LogExceptionError("GetSupGoodsReceiveNoteList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetSupGoodsReceiveNoteListResponse>.Result.ServerError(ex.Message, false);
            }

            GetSupGoodsReceiveNoteListResponse response = new GetSupGoodsReceiveNoteListResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupGoodsReceiveNoteList = new PagedList<SupGoodsReceiveNoteERP>()
                {
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,
                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processSupGoodsReceiveNoteList
                },
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetSupGoodsReceiveNoteListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Failures outside the procedure block are returned without logging.
            return Envelope<GetSupGoodsReceiveNoteListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}
