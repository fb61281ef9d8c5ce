/*
 * Returns one page of supplier goods return note headers, filtered, sorted and paged by the stored
 * procedure WelroNia_GetGoodsReturnNoteList. After the same setup check as the single-note query,
 * the handler loads all users and runs the procedure through Dapper on the
 * MultiTenantSharedDbConnection connection string. The call runs inside a read-committed
 * transaction scope. Each returned header is mapped with SupGoodsReturnNoteERP.MapFromEntity
 * without detail lines. Paging totals are read from the returned rows and packed, together with
 * the request's page values, into a PagedList. The validator requires both date bounds to be set.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.WelroNia;
using System;
using Azure.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class GetSupGoodsReturnNoteListHandler : IRequestHandler<GetSupGoodsReturnNoteListQuery, Envelope<GetSupGoodsReturnNoteListResponse>>
    {

        private readonly IWelroNiaService _welroNiaService;
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Used only by the inner catch around the stored procedure call; other failures are
        /// returned without logging.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        public GetSupGoodsReturnNoteListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetSupGoodsReturnNoteListResponse>> Handle(GetSupGoodsReturnNoteListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                var checkWelroNiaSetupRequest = new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                };

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupRequest);
                // When the integration is not set up, the reply is still Ok and carries only the
                // setup result, so callers must read CheckWelroNiaSetup before the list.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                    return Envelope<GetSupGoodsReturnNoteListResponse>.Result.Ok(new GetSupGoodsReturnNoteListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse
                    });
                // A missing current connection is an error only when the caller named a
                // connection. With an empty ConnectionID the query continues and @ConnectionID is
                // sent as an empty string.
                if (!String.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
                    return Envelope<GetSupGoodsReturnNoteListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));




                // All users are loaded once so every mapped row can resolve creator and modifier
                // names in memory.
                var dbUserList = await _dbContext.Users.ToListAsync();

                int totalItems = 0, totalPages = 0;
                List<SupGoodsReturnNoteERP> processSupGoodsReturnNoteList = new List<SupGoodsReturnNoteERP>();
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // Required joins an ambient transaction if one exists. Async flow is enabled
                    // so the scope follows the awaited query onto other threads.
                    TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
                    var transactionOptions = new TransactionOptions()
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2),
                    };
                    using (var tranScope = new TransactionScope(transactionScopeOption, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // The connection is opened inside the scope, so it enlists in the
                            // scope's transaction.
                            sqlConnection.Open();
                            // Parameters are passed by position, so their order here must match
                            // the procedure's parameter list.
                            var sql = "EXEC WelroNia_GetGoodsReturnNoteList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                            var parameters = new Dapper.DynamicParameters();
                            parameters.Add("@PageNumber", request.PageNumber);
                            parameters.Add("@PagePerRow", request.RowsPerPage);
                            // Null search and sort values are sent as empty strings rather than as
                            // missing values.
                            parameters.Add("@SearchText", request.SearchText ?? "");
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", dbType: DbType.String);
                            parameters.Add("@LocationID", request.LocationID, dbType: DbType.String);
                            parameters.Add("@SortBy", request.SortBy ?? "", dbType: DbType.String);
                            parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                            parameters.Add("@StartDate", request.StartDate);
                            parameters.Add("@EndDate", request.EndDate);

                            // Each result row is read as a header entity that also carries
                            // TotalItems and TotalPages; commandTimeout is in seconds.
                            var spResult = await sqlConnection.QueryAsync<AcWelroNiaSupGoodsReturnNoteM>(sql, parameters, commandTimeout: 500);
                            // The totals are taken from the first row. An empty page therefore
                            // reports 0 items and 0 pages, and the list stays empty.
                            totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                            totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                            // An empty detail list is passed, so IsTotalItemMatch is true only for
                            // headers whose TotalItem is 0. Stock department control keeps its
                            // default of false.
                            processSupGoodsReturnNoteList = spResult.Select(item => SupGoodsReturnNoteERP.MapFromEntity(item, new(), dbUserList)).ToList();
                            sqlConnection.Close();
                            // Complete marks the scope as successful before it is disposed;
                            // without this call the transaction rolls back on disposal.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures inside the scope are logged and returned as a server error.
                    await _exceptionLogService.LogExceptionError("GetSupGoodsReturnNoteList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Returning here skips building the paged response, so the client receives
                    // only the error message.
                    return Envelope<GetSupGoodsReturnNoteListResponse>.Result.ServerError(ex.Message);
                }

                // CurrentPage and TotalRowsPerPage echo the request, while the totals come from
                // the procedure. SyncedDate records the UTC time the response was built.
                GetSupGoodsReturnNoteListResponse response = new()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGoodsReturnNoteList = new PagedList<SupGoodsReturnNoteERP>()
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = processSupGoodsReturnNoteList
                    },
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetSupGoodsReturnNoteListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // The outer catch covers the setup check and user load, and returns only the
                // message without logging.
                return Envelope<GetSupGoodsReturnNoteListResponse>.Result.ServerError(ex.Message);
            }
        }
    }
    public class GetSupGoodsReturnNoteListQuery : FilterableQuery, IRequest<Envelope<GetSupGoodsReturnNoteListResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        /// <summary>
        /// The integer is passed to the procedure unchanged.
        /// </summary>
        public int IsSyncedToGalsaRo { get; set; } = 0;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
    public class GetSupGoodsReturnNoteListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public PagedList<SupGoodsReturnNoteERP> SupGoodsReturnNoteList { get; set; } = new();
    }
    public class GetSupGoodsReturnNoteListQueryValidator : AbstractValidator<GetSupGoodsReturnNoteListQuery>
    {
        public GetSupGoodsReturnNoteListQueryValidator()
        {
            // NotEmpty on a DateTime rejects default(DateTime), so an unbound start or end date
            // fails validation. Cascade Stop ends checks for that property at the first failure.
            RuleFor(v => v.StartDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

            RuleFor(v => v.EndDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
}
