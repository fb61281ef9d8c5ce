/*
 * Returns one page of supplier goods-receive record headers for a connection, location and date
 * range. After the WelroNia setup check, the handler runs the stored procedure
 * WelroNia_GetGoodsReceiveRecordList through Dapper against the shared multi-tenant database,
 * inside a read-committed TransactionScope. It maps each returned master row with no detail lines
 * and wraps the rows, plus paging totals taken from the procedure's output, in a PagedList.
 * Failures in the procedure call are logged through ExceptionLogService before being returned;
 * other failures return only the message. A FluentValidation validator requires both dates to be
 * set.
 */
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1_0.WelroNia.Supplier
{
    /// <summary>
    /// Paging, search text and sort come from FilterableQuery. IsSyncedToGalsaRo defaults to 0 and
    /// is passed to the procedure unchanged.
    /// </summary>
    public class GetSupGoodsReceiveRecordListQuery : FilterableQuery, IRequest<Envelope<GetSupGoodsReceiveRecordListResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int IsSyncedToGalsaRo { get; set; } = 0;
    }

    public class GetSupGoodsReceiveRecordListHandler : IRequestHandler<GetSupGoodsReceiveRecordListQuery, Envelope<GetSupGoodsReceiveRecordListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly IApplicationDbContext _dbContext;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetSupGoodsReceiveRecordListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext,
            ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// The outer try catches failures from the setup check and the user load. The inner try
        /// covers only the stored-procedure call and its mapping.
        /// </summary>
        public async Task<Envelope<GetSupGoodsReceiveRecordListResponse>> Handle(
               GetSupGoodsReceiveRecordListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();

            try
            {
                var checkWelroNiaSetupCommand = new CheckWelroNiaSetupCommand();
                checkWelroNiaSetupCommand.ConnectionID = request.ConnectionID;
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCommand);

                // Not set up: the call succeeds with the setup result and the empty PagedList
                // created by the response's property initializer.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetSupGoodsReceiveRecordListResponse>.Result.Ok(new GetSupGoodsReceiveRecordListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse
                    });
                }
                // Unlike the single-record query, a missing current connection is an error only
                // when a ConnectionID was supplied. With an empty ConnectionID the handler
                // continues, and the procedure receives an empty string as @ConnectionID.
                if (!string.IsNullOrEmpty(request.ConnectionID) && checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetSupGoodsReceiveRecordListResponse>.Result
                        .BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Loaded once and shared by every row's mapping.
                var dbUserList = await _dbContext.Users.ToListAsync();

                //SP Query Parameters
                var totalItems = 0;
                var totalPages = 0;
                var processSupGoodsReceiveRecordList = new List<SupGoodsReceiveRecordERP>();
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // TransactionScopeAsyncFlowOption.Enabled keeps the ambient transaction across
                    // the await on QueryAsync. The SqlConnection opened inside the scope enlists
                    // in it. The scope itself times out after two minutes.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();
                            // The parameters are positional in the EXEC text, so their order here
                            // must match the procedure's parameter list.
                            var sql = "EXEC WelroNia_GetGoodsReceiveRecordList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";
                            var parameters = new DynamicParameters();
                            parameters.Add("@PageNumber", request.PageNumber);
                            parameters.Add("@PagePerRow", request.RowsPerPage);
                            // Null search text and sort are sent as empty strings. LocationID is
                            // sent as it stands, including null.
                            parameters.Add("@SearchText", request.SearchText ?? "");
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", System.Data.DbType.String);
                            parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String);
                            parameters.Add("@SortBy", request.SortBy ?? "", System.Data.DbType.String);
                            parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                            parameters.Add("@StartDate", request.StartDate);
                            parameters.Add("@EndDate", request.EndDate);

                            // Each result row is materialised as a master entity, and that entity
                            // also carries the TotalItems and TotalPages values.
                            var spResult = await sqlConnection.QueryAsync<AcWelroNiaSupGoodsReceiveRecordM>(sql, parameters, commandTimeout: 500);

                            // Totals are read from the first row only; when the page is empty,
                            // both stay 0.
                            totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                            totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;
                            // Each header is mapped with an empty detail list and stock-department
                            // control off, so list items carry no line data.
                            processSupGoodsReceiveRecordList = spResult.Select(item => SupGoodsReceiveRecordERP.MapFromEntity(item, new List<AcWelroNiaSupGoodsReceiveRecordD>(), dbUserList, false)).ToList();

                            sqlConnection.Close();
                            // Complete is reached only after the query and mapping succeed.
                            // Leaving the scope without calling it rolls the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged with the exception and the request as JSON, then
                    // returned as a server error.
                    await _exceptionLogService.LogExceptionError("GetSupGoodsReceiveRecordList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetSupGoodsReceiveRecordListResponse>.Result.ServerError(ex.Message);
                }

                // CurrentPage and TotalRowsPerPage echo the request, while TotalPages and
                // TotalRows come from the procedure. SyncedDate records, in UTC, when this
                // response was built.
                var response = new GetSupGoodsReceiveRecordListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGoodsReceiveRecordList = new PagedList<SupGoodsReceiveRecordERP>()
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = processSupGoodsReceiveRecordList
                    },
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetSupGoodsReceiveRecordListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures outside the procedure block, such as in the setup check or the user
                // load, are returned here without being logged.
                return Envelope<GetSupGoodsReceiveRecordListResponse>.Result
                    .ServerError(ex.Message);
            }
        }
    }

    public class GetSupGoodsReceiveRecordListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public PagedList<SupGoodsReceiveRecordERP> SupGoodsReceiveRecordList { get; set; } = new PagedList<SupGoodsReceiveRecordERP>();
        public DateTime SyncedDate { get; set; }
    }

    /// <summary>
    /// NotEmpty on a DateTime rejects the type's default value, so a request that leaves either
    /// date unset fails validation. The order of the two dates is not checked.
    /// </summary>
    public class GetSupGoodsReceiveRecordListQueryValidator : AbstractValidator<GetSupGoodsReceiveRecordListQuery>
    {
        public GetSupGoodsReceiveRecordListQueryValidator()
        {
            RuleFor(v => v.StartDate).NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));
            RuleFor(v => v.EndDate).NotEmpty().WithMessage((m) => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
}
