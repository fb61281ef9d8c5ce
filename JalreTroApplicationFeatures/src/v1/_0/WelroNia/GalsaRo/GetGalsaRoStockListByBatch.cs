/*
 * Serves one page of stock rows for a location from the shared multi-tenant database. The handler
 * first asks IWelroNiaService whether the connection is set up; a missing setup yields an Ok
 * envelope with an empty list, and a missing current connection yields BadRequest. Otherwise it
 * runs DYM_GetStockListByBatch with paging and keyword parameters inside a read-committed
 * transaction scope, maps each returned row through GalsaRoStockDLocation.MapFromEntity, and sets
 * HasNextPage from whether the page came back full. Database errors are logged through
 * ExceptionLogService before a server-error envelope is returned; other errors return the same
 * kind of envelope without logging.
 */
using FluentValidation;
using MediatR;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;
using System;
using Dapper;
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Checks the WelroNia setup for the connection. It then runs the DYM_GetStockListByBatch
    /// procedure on the shared database and maps each row to a list item.
    /// </summary>
    public class GetGalsaRoStockListByBatchHandler : IRequestHandler<GetGalsaRoStockListByBatchQuery, Envelope<GetGalsaRoStockListByBatchResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Stores the injected setup service, exception logger and configuration used by Handle.
        /// </summary>
        public GetGalsaRoStockListByBatchHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoStockListByBatchResponse>> Handle(GetGalsaRoStockListByBatchQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            try
            {
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // A connection that is not set up is not an error: the caller gets Ok with the
                // setup result, an empty StockList and HasNextPage false, and no database call is
                // made.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var badResponse = new GetGalsaRoStockListByBatchResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        HasNextPage = false
                    };

                    return Envelope<GetGalsaRoStockListByBatchResponse>.Result.Ok(badResponse);
                }

                // Checked after the setup flag, because CurrentConnection supplies the procedure's
                // @ConnectionID value below.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    var connectionNotFound = String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection);
                    return Envelope<GetGalsaRoStockListByBatchResponse>.Result.BadRequest(connectionNotFound);
                }

                List<GalsaRoStockDLocation> stockList = new List<GalsaRoStockDLocation>();
                bool hasNextPage = false;
                // Always the shared database connection string; the connection from the setup
                // check reaches the procedure only as the @ConnectionID parameter.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // Database failures are caught here and logged, and the request returns a server
                // error.
                try
                {
                    // Read committed with a 3-minute transaction timeout.
                    var tranOption = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(3)
                    };

                    // Async flow is enabled so the ambient transaction survives the await on
                    // QueryAsync inside the scope.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, tranOption, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var connection = new SqlConnection(connectionString))
                        {
                            // Opening inside the scope lets SqlClient enlist the connection in the
                            // ambient transaction.
                            connection.Open();
                            //SQL Server Stored Procedure: 'DYM_GetStockListByBatch'
                            string sql = "EXEC DYM_GetStockListByBatch @ConnectionID, @AcLocationID, @PageNumber, @PageSize, @Keyword, @KeywordType";

                            var parameters = new DynamicParameters();
                            // Sends AcWelroNiaConnectionID from the setup result rather than
                            // request.ConnectionID.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            parameters.Add("@AcLocationID", request.LocationID, System.Data.DbType.String);
                            // PageNumber defaults to 0 and RowsPerPage is the page size; both go
                            // to the procedure unchanged, so their base and limits are whatever
                            // DYM_GetStockListByBatch expects.
                            parameters.Add("@PageNumber", request.PageNumber);      
                            parameters.Add("@PageSize", request.RowsPerPage);      
                            // A null Keyword or KeywordType is sent as a database NULL by Dapper.
                            parameters.Add("@Keyword", request.Keyword);     
                            parameters.Add("@KeywordType", request.KeywordType);     

                             //commandTimeout: 500 = 500 seconds = 8 mins 20 seconds
                            var spResult = await connection.QueryAsync<CommonStockDetailsResponseGalsaro>(sql, parameters, commandTimeout: 500);
                            // Dapper maps result columns to CommonStockDetailsResponseGalsaro
                            // properties by name; each row is then copied into a
                            // GalsaRoStockDLocation.
                            stockList = spResult.Select(item => GalsaRoStockDLocation.MapFromEntity(item)).ToList();

                            connection.Close();

                            // Marks the scope complete so it commits on dispose; if anything above
                            // throws, this is skipped and disposing the scope rolls back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the serialized exception and the request, tagged with the feature name
                    // and Handle, then returns the exception message as a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockListByBatch", nameof(Handle), JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoStockListByBatchResponse>.Result.ServerError(ex.Message, false);
                }


                // A full page is taken to mean more rows may exist: with RowsPerPage 50, 50 rows
                // gives true and 30 gives false. An exact multiple makes the last full page report
                // true and the next call return zero rows; RowsPerPage 0 always gives true.
                var response = new GetGalsaRoStockListByBatchResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockList = stockList,
                    HasNextPage = stockList.Count >= request.RowsPerPage
                };

                return Envelope<GetGalsaRoStockListByBatchResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches failures outside the database block, such as from the setup check, and
                // returns their message without logging.
                return Envelope<GetGalsaRoStockListByBatchResponse>.Result.ServerError(ex.Message, false);
            }

        }
    }

    public class GetGalsaRoStockListByBatchQuery : IRequest<Envelope<GetGalsaRoStockListByBatchResponse>>
    {
        /// <summary>
        /// Used only for the setup check; the procedure receives the connection ID found by that
        /// check.
        /// </summary>
        public string ConnectionID { get; set; } = default!;
        public string LocationID { get; set; } = default!;
        public int PageNumber { get; set; } = 0;
        public int RowsPerPage { get; set; }
        public String? Keyword { get; set; }
        public String? KeywordType { get; set; }
    }

    public class GetGalsaRoStockListByBatchResponse
    {
        public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Initialized empty so the not-set-up response still carries a non-null list.
        /// </summary>
        public List<GalsaRoStockDLocation> StockList { get; set; } = new List<GalsaRoStockDLocation>();
        public bool HasNextPage { get; set; } = false;
    }

    /// <summary>
    /// One row of the batch list: identifying, pricing and classification fields plus
    /// BalanceQuantity and BalanceQuantityLocation as two separate quantities.
    /// </summary>
    public class GalsaRoStockDLocation
    {
        public String? AcStockID { get; set; }
        public String? AcStockUOMID { get; set; }
        public String? StockBarcode { get; set; }
        public String? StockDescription1 { get; set; }
        public decimal StockCost { get; set; }
        public decimal StockReferenceCost { get; set; }
        public decimal StockPrice1 { get; set; }
        public decimal StockPrice2 { get; set; }
        public decimal StockPrice3 { get; set; }
        public decimal StockPrice4 { get; set; }
        public decimal StockPrice5 { get; set; }
        public String? StockArticleNo { get; set; }
        public String? StockISBN { get; set; }
        public String? AcStockBrandID { get; set; }
        public String? AcStockCategoryID { get; set; }
        public String? AcStockGroupID { get; set; }
        public String? AcStockColorID { get; set; }
        public String? AcStockSizeID { get; set; }
        public String? AcStockUDGroup1ID { get; set; }
        public String? AcStockUDGroup2ID { get; set; }
        public String? AcStockUDGroup3ID { get; set; }
        public String? AcStockDepartmentID { get; set; }
        public String? AcCompanyID { get; set; }
        public decimal StockPOSPrice { get; set; }
        public String? AcLocationID { get; set; }
        public decimal BalanceQuantity { get; set; }
        public decimal BalanceQuantityLocation { get; set; }
        public bool IsMasterBarcode { get; set; } = false;

        /// <summary>
        /// Copies every property one-to-one from the row, with no formatting; source fields absent
        /// here, such as StockImage, are dropped.
        /// </summary>
        public static GalsaRoStockDLocation MapFromEntity(CommonStockDetailsResponseGalsaro galsaroResponse)
        {
            ObjectHelper o = new ObjectHelper();
            return new GalsaRoStockDLocation
            {
                AcStockID = galsaroResponse.AcStockID,
                AcStockUOMID = galsaroResponse.AcStockUOMID,
                StockBarcode = galsaroResponse.StockBarcode,
                StockDescription1 = galsaroResponse.StockDescription1,
                IsMasterBarcode = galsaroResponse.IsMasterBarcode,
                StockCost = galsaroResponse.StockCost,
                StockReferenceCost = galsaroResponse.StockReferenceCost,
                StockPrice1 = galsaroResponse.StockPrice1,
                StockPrice2 = galsaroResponse.StockPrice2,
                StockPrice3 = galsaroResponse.StockPrice3,
                StockPrice4 = galsaroResponse.StockPrice4,
                StockPrice5 = galsaroResponse.StockPrice5,
                StockArticleNo = galsaroResponse.StockArticleNo,
                StockISBN = galsaroResponse.StockISBN,
                AcStockBrandID = galsaroResponse.AcStockBrandID,
                AcStockCategoryID = galsaroResponse.AcStockCategoryID,
                AcStockGroupID = galsaroResponse.AcStockGroupID,
                AcStockColorID = galsaroResponse.AcStockColorID,
                AcStockSizeID = galsaroResponse.AcStockSizeID,
                AcStockUDGroup1ID = galsaroResponse.AcStockUDGroup1ID,
                AcStockUDGroup2ID = galsaroResponse.AcStockUDGroup2ID,
                AcStockUDGroup3ID = galsaroResponse.AcStockUDGroup3ID,
                AcStockDepartmentID = galsaroResponse.AcStockDepartmentID,
                AcCompanyID = galsaroResponse.AcCompanyID,
                StockPOSPrice = galsaroResponse.StockPOSPrice,
                AcLocationID = galsaroResponse.AcLocationID,
                BalanceQuantity = galsaroResponse.BalanceQuantity,
                BalanceQuantityLocation = galsaroResponse.BalanceQuantityLocation
            };
        }

    }

    /// <summary>
    /// Declares no rules, so every query passes this validator.
    /// </summary>
    public class GetGalsaRoStockListByBatchQueryValidator : AbstractValidator<GetGalsaRoStockListByBatchQuery>
    {
        public GetGalsaRoStockListByBatchQueryValidator()
        {
        }
    }
}
