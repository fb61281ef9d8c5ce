/*
 * Serves stock-take documents for an integration connection through two MediatR query handlers.
 * The list handler first checks integration setup for the requested connection and loads all
 * application users. It then calls a stored procedure through Dapper on the shared multi-tenant
 * connection inside a read-committed transaction scope. Each header row is mapped without detail
 * lines, and paging totals are taken from the first row. The single-document handler runs the same
 * setup check, reads one header through the EF context filtered by connection and document id,
 * then reads its detail lines and maps them with the user list. Both handlers report failures
 * inside the Envelope instead of throwing, and validators check the required dates and ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FluentValidation;
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Features.v1_0.WelroNia.Inventory;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using System.Transactions;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
#region Get List
    /// <summary>
    /// Handles the paged list query in a fixed order: setup check, connection check, user load,
    /// procedure call, then building the response.
    /// </summary>
    public class GetStockTakeListHandler : IRequestHandler<GetStockTakeListQuery, Envelope<GetStockTakeListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly IApplicationDbContext _dbContext;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public GetStockTakeListHandler(IWelroNiaService welroNiaService,
                                IApplicationDbContext dbContext,
                                ExceptionLogService exceptionLogService,
                                IConfiguration configuration,
                                IHttpContextAccessor httpContextAccessor)
        {
            _welroNiaService = welroNiaService;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<Envelope<GetStockTakeListResponse>> Handle(GetStockTakeListQuery request, CancellationToken cancellationToken)
        {
            // The user id is read before any other work, but it is only sent to the procedure when
            // AssignStatus is 3 or 5.
            string userId = _httpContextAccessor.GetUserId();
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                // The setup check resolves CurrentConnection from request.ConnectionID, and its
                // AcWelroNiaConnectionID becomes the procedure's connection filter.
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                // When the integration is not set up, the response is Ok and carries only the
                // setup result, so callers must check CheckWelroNiaSetup before reading the list.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetStockTakeListResponse>.Result.Ok(new GetStockTakeListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse
                    });
                }

                // A bad request is returned only when the caller named a connection that could not
                // be resolved. With an empty ConnectionID and no current connection, the query
                // still runs and sends an empty string as @ConnectionID.
                if (!string.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetStockTakeListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // The whole Users table is loaded once and passed to MapFromEntity for every row,
                // so mapping makes no per-row user query.
                var dbUserList = await _dbContext.Users.ToListAsync();

                int totalItems = 0;
                int totalPages = 0;

                List<StockTakeERP> processStockTakeList = new();

                // The procedure runs on the connection string from configuration, not through
                // _dbContext.
                string? connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {

                    // The SqlConnection opened inside this scope takes part in the ambient
                    // transaction. Complete is reached only after the query and mapping succeed.
                    // If an exception escapes first, the scope is disposed without Complete and
                    // the transaction is not committed.
                    using (var tranScope = new TransactionScope(
                        TransactionScopeOption.Required,
                        new TransactionOptions()
                        {
                            IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                            Timeout = TimeSpan.FromMinutes(2)
                        },
                        TransactionScopeAsyncFlowOption.Enabled)) //Set TransactionScopeAsyncFlowOption.Enabled for handling Transaction when await used
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();
                            // Parameters are passed by position, so their order here must match
                            // the procedure's parameter list.
                            string sql = "EXEC WelroNia_GetStockTakeList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @StartDate, @EndDate, @Status, @AssignStatus, @AcUserID";

                            var parameters = new DynamicParameters();
                            parameters.Add("@PageNumber", request.PageNumber);
                            parameters.Add("@PagePerRow", request.RowsPerPage);
                            // A null SearchText or SortBy is sent as an empty string, so the
                            // procedure never receives NULL for these.
                            parameters.Add("@SearchText", request.SearchText ?? "");
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                            parameters.Add("@LocationID", request.LocationID, DbType.String);
                            parameters.Add("@SortBy", request.SortBy ?? "", DbType.String);
                            parameters.Add("@StartDate", request.StartDate);
                            parameters.Add("@EndDate", request.EndDate);
                            parameters.Add("@Status", request.Status);
                            parameters.Add("@AssignStatus", request.AssignStatus);
                            // For example, AssignStatus 3 or 5 sends the current user's id, while
                            // AssignStatus 0 sends an empty string.
                            parameters.Add("@AcUserID", request.AssignStatus == 3 || request.AssignStatus == 5 ? userId : "");

                            // commandTimeout is in seconds and applies to this command only.
                            var spResult = await sqlConnection.QueryAsync<AcWelroNiaStockTakeM>(sql, parameters, commandTimeout: 500);

                            // Each row carries the paging totals, so the first row is enough. An
                            // empty result leaves both totals at 0.
                            totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                            totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                            processStockTakeList = spResult
                            .Select(item =>
                            {
                                // List rows are mapped with an empty detail list, because detail
                                // lines are loaded only by the single-document handler.
                                return StockTakeERP.MapFromEntity(item, new List<AcWelroNiaStockTakeD>(), dbUserList);
                            })
                            .ToList();

                            sqlConnection.Close();
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the procedure call is logged here and returned as a
                    // server error.
                    await _exceptionLogService.LogExceptionError("GetStockTakeList", "Handle",
                        JsonConvert.SerializeObject(ex),
                        JsonConvert.SerializeObject(request));
                    // Returning here skips building the response, so a failed procedure call never
                    // yields a partial list.
                    return Envelope<GetStockTakeListResponse>.Result.ServerError(ex.Message, false);
                }

                // Echoes the requested page number and rows per page.
                var response = new GetStockTakeListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockTakeList = new PagedList<StockTakeERP>
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = processStockTakeList
                    },
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetStockTakeListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This outer catch covers failures in the setup check, the user load or the
                // response building. It returns the message without writing to the exception log.
                return Envelope<GetStockTakeListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// Paging, search and sort values (PageNumber, RowsPerPage, SearchText, SortBy) come from
    /// FilterableQuery. A Status or AssignStatus of 0 is sent to the procedure as given.
    /// </summary>
    public class GetStockTakeListQuery : FilterableQuery, IRequest<Envelope<GetStockTakeListResponse>>
    {
        public string? ConnectionID { get; set; }
        public string? LocationID { get; set; }
        /// <summary>
        /// StartDate and EndDate are non-nullable, so an omitted value arrives as
        /// default(DateTime), which the validator's NotEmpty rule rejects.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Status { get; set; } = 0;
        public int AssignStatus { get; set; } = 0;
    }

    public class GetStockTakeListResponse
    {
        public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// The list is initialised so the not-set-up response, which sets only CheckWelroNiaSetup,
        /// still carries an empty non-null list.
        /// </summary>
        public PagedList<StockTakeERP> StockTakeList { get; set; } = new();
    }

    public class GetStockTakeListQueryValidator : AbstractValidator<GetStockTakeListQuery>
    {
        public GetStockTakeListQueryValidator()
        {
            // Both dates are required, and no rule here compares StartDate with EndDate.
            RuleFor(v => v.StartDate)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));
            RuleFor(v => v.EndDate)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
#endregion

#region Get by MID
    /// <summary>
    /// Returns one stock-take document with its detail lines, using EF queries instead of the
    /// stored procedure.
    /// </summary>
    public class GetStockTakeHandler : IRequestHandler<GetStockTakeQuery, Envelope<GetStockTakeResponse>>
    {

        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;

        public GetStockTakeHandler(IApplicationDbContext dbContext,
                                    IWelroNiaService welroNiaService,
                                    ExceptionLogService exceptionLogService,
                                    IConfiguration configuration)
        {
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
        }

        public async Task<Envelope<GetStockTakeResponse>> Handle(GetStockTakeQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    // A new empty StockTakeERP is returned instead of null, so callers can read
                    // StockTake without a null check when setup is missing.
                    return Envelope<GetStockTakeResponse>.Result.Ok(new GetStockTakeResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        StockTake = new StockTakeERP()
                    });
                }

                // Unlike the list handler, a missing current connection is always a bad request
                // here, even when ConnectionID is empty.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetStockTakeResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // The header is filtered by both connection and document id, so a document
                // belonging to another connection is reported as not found.
                var dbStockTakeM = await _dbContext.AcWelroNiaStockTakeM  //Get Header Data
                                                    .Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID &&
                                                    c.AcWelroNiaStockTakeMID == request.DocumentMID).FirstOrDefaultAsync();

                if (dbStockTakeM == null)
                {
                    return Envelope<GetStockTakeResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTake), false);
                }
                // Users are loaded only after the header is found, so the not-found path skips
                // this query.
                var dbUserList = await _dbContext.Users.ToListAsync();

                // Detail lines are filtered by document id only. The header lookup above has
                // already tied that id to the current connection.
                var dbStockTakeDList = await _dbContext.AcWelroNiaStockTakeD //Get Detail Data
                                    .Where(c => c.AcWelroNiaStockTakeMID == request.DocumentMID)
                                    .ToListAsync();

                // Header, detail lines and users are combined into one StockTakeERP by the same
                // mapper the list handler uses.
                var processStockTake = StockTakeERP.MapFromEntity(dbStockTakeM, dbStockTakeDList, dbUserList);


                var response = new GetStockTakeResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockTake = processStockTake
                };

                return Envelope<GetStockTakeResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetStockTakeResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    public class GetStockTakeQuery : IRequest<Envelope<GetStockTakeResponse>>
    {
        public string? ConnectionID { get; set; }
        public string? DocumentMID { get; set; }
    }

    public class GetStockTakeResponse
    {
        public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
        public StockTakeERP? StockTake { get; set; }
    }

    /// <summary>
    /// Requires both ConnectionID and DocumentMID. CascadeMode.Stop ends each property's checks at
    /// its first failing rule.
    /// </summary>
    public class GetStockTakeDetailsListQueryValidator : AbstractValidator<GetStockTakeDetailsListQuery>
    {
        public GetStockTakeDetailsListQueryValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
           .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));

            // The message formats the stock-take resource with " MID" appended, in the same
            // pattern as the connection id message above.
            RuleFor(v => v.DocumentMID).Cascade(CascadeMode.Stop)
           .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTake, " MID")));
        }
    }
#endregion
}
