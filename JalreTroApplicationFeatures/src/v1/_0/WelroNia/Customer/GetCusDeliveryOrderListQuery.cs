/*
 * Returns one page of delivery-order headers for a WelroNia connection, together with the setup
 * check result and paging totals. The handler first asks IWelroNiaService whether setup is
 * complete and which connection applies. It then loads every application user and calls the
 * WelroNia_GetDeliveryOrderList stored procedure through Dapper inside its own transaction scope.
 * Each returned row is mapped with CusDeliveryOrderERP.MapFromEntity using no detail rows, and the
 * paging totals are read from the first row. The validator rejects a query whose StartDate or
 * EndDate is left at its default value.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Dapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;
public class GetCusDeliveryOrderListHandler : IRequestHandler<GetCusDeliveryOrderListQuery, Envelope<GetCusDeliveryOrderListResponse>>
{
    #region Constructor (1)

    private readonly IWelroNiaService _welroNiaService;
    private readonly IApplicationDbContext _dbContext;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public GetCusDeliveryOrderListHandler(IWelroNiaService welroNiaService, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _dbContext = dbContext;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }

    #endregion Constructor (1)

    #region Methods (1)

    // Public Methods (1) 

    public async Task<Envelope<GetCusDeliveryOrderListResponse>> Handle(GetCusDeliveryOrderListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper _objectHelper = new ObjectHelper();

        try
        {
            CheckWelroNiaSetupResponse currentCheckWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(
                new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID,
                }
            );

            // Incomplete setup is not an error: the reply is Ok and carries only the setup result
            // and the response's default empty page.
            if (!currentCheckWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetCusDeliveryOrderListResponse>.Result.Ok(new GetCusDeliveryOrderListResponse
                {
                    CheckWelroNiaSetup = currentCheckWelroNiaSetupResponse,
                });
            }

            // A missing connection is an error only when the caller named one. With no
            // ConnectionID and no resolved connection the query goes on, and the procedure
            // receives an empty @ConnectionID.
            if (!string.IsNullOrEmpty(request.ConnectionID) && currentCheckWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetCusDeliveryOrderListResponse>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)
                );
            }

            // Users are loaded once and reused for every row's name lookup, rather than looked up
            // per row.
            var dbUserList = await _dbContext.Users.ToListAsync();

            int totalItems = 0;
            int totalPages = 0;

            List<CusDeliveryOrderERP> processCusDeliveryOrderList = new List<CusDeliveryOrderERP>();

            // The procedure runs on this named connection string through a plain SqlConnection,
            // not through _dbContext.
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                // RequiresNew starts a fresh ambient transaction, independent of any surrounding
                // one, at ReadCommitted with a one-minute timeout.
                var cmdType = TransactionScopeOption.RequiresNew;
                var transOption = new TransactionOptions()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(1)
                };

                // TransactionScopeAsyncFlowOption.Enabled lets the scope flow across the await on
                // QueryAsync. Without it, disposing the scope after the await can throw.
                using (TransactionScope tranScope = new TransactionScope(cmdType, transOption, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        // Opening the connection inside the scope enlists it in that transaction.
                        conn.Open();


                        string sql = "EXEC WelroNia_GetDeliveryOrderList @PageNumber, @PagePerRow, @SearchText, @ConnectionID, @LocationID, @SortBy, @IsSyncedToGalsaRo, @StartDate, @EndDate";

                        var parameters = new DynamicParameters();
                        parameters.Add("@PageNumber", request.PageNumber);
                        parameters.Add("@PagePerRow", request.RowsPerPage);
                        // Null search and sort values are sent as empty strings, while LocationID
                        // is passed as given, which may be null.
                        parameters.Add("@SearchText", request.SearchText ?? "");
                        // The resolved connection's ID is sent, not request.ConnectionID, and it
                        // falls back to "" when no connection was resolved.
                        parameters.Add("@ConnectionID", currentCheckWelroNiaSetupResponse?.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                        parameters.Add("@LocationID", request.LocationID, DbType.String);
                        parameters.Add("@SortBy", request.SortBy ?? "", DbType.String);
                        parameters.Add("@IsSyncedToGalsaRo", request.IsSyncedToGalsaRo);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        // commandTimeout is in seconds, so the command may run up to 500 seconds.
                        var spResult = await conn.QueryAsync<AcWelroNiaCusDeliveryOrderM>(sql, parameters, commandTimeout: 500);

                        // Only the first row's totals are read, since each row carries the overall
                        // counts. An empty page yields 0 items and 0 pages.
                        totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                        totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                        processCusDeliveryOrderList = spResult.Select(item =>
                        {
                            // No detail rows are loaded for the list, so each item has an empty
                            // CusDeliveryOrderDList, and IsTotalItemMatch is true only when its
                            // TotalItem is 0.
                            return CusDeliveryOrderERP.MapFromEntity(item, new List<AcWelroNiaCusDeliveryOrderD>(), dbUserList);

                        }).ToList();

                        conn.Close();
                        // Complete is reached only when everything above succeeds. If an exception
                        // skips it, disposing the scope rolls the transaction back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and returned as a server error, so it is not mistaken
                // for an empty page.
                await _exceptionLogService.LogExceptionError("GetCusDeliveryOrderList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetCusDeliveryOrderListResponse>.Result.ServerError(ex.Message);
            }

            // CurrentPage and TotalRowsPerPage echo the request, and SyncedDate is the server's
            // UTC time when the reply is built.
            GetCusDeliveryOrderListResponse response = new GetCusDeliveryOrderListResponse{
                CheckWelroNiaSetup = currentCheckWelroNiaSetupResponse,
				CusDeliveryOrderList = new PagedList<CusDeliveryOrderERP>(){
                    CurrentPage = request.PageNumber,
                    TotalRowsPerPage = request.RowsPerPage,
                    TotalPages = totalPages,
                    TotalRows = totalItems,
                    Items = processCusDeliveryOrderList
                },
                SyncedDate = DateTime.UtcNow,
            };

            return Envelope<GetCusDeliveryOrderListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Failures in the setup check, the user load or building the response end here as a
            // ServerError with the message, without the logging done in the inner catch.
            return Envelope<GetCusDeliveryOrderListResponse>.Result.ServerError(ex.Message);
        }
    }

    #endregion Methods (1)
}

public class GetCusDeliveryOrderListQuery : FilterableQuery, IRequest<Envelope<GetCusDeliveryOrderListResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public int IsSyncedToGalsaRo { get; set; } = 0;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class GetCusDeliveryOrderListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// Defaults to an empty PagedList, so the not-set-up reply still carries a page object.
    /// </summary>
    public PagedList<CusDeliveryOrderERP> CusDeliveryOrderList { get; set; } = new PagedList<CusDeliveryOrderERP>();
    public DateTime SyncedDate { get; set; }
}

public class GetCusDeliveryOrderListQueryValidator : AbstractValidator<GetCusDeliveryOrderListQuery>
{
    public GetCusDeliveryOrderListQueryValidator()
    {
        // NotEmpty on a DateTime fails for default(DateTime), so an omitted start or end date is
        // rejected.
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop).NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop).NotEmpty()
            .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}
