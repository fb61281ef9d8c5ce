/*
 * Answers a query for a supplier's purchase-order rows by location, with an extra flag passed to
 * the procedure as @IsForGRR and an optional stock-department filter. The handler checks the
 * connection's setup through IWelroNiaService and returns early if it is not set up or has no
 * current connection. Otherwise it runs DYM_GetSupPurchaseOrderMList on the shared database inside
 * a ReadCommitted transaction scope. It copies each row into a new GalsaRoSupPOM, which carries
 * currency-rate and local-total amounts, and stamps the response with the UTC time.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json;
using FluentValidation;
using System.Linq;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Handles the query for a supplier's purchase orders, optionally narrowed to those relevant to
    /// goods receipt. The flow matches the goods-receipt list: setup problems return early, and
    /// query failures yield a server error.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListHandler : IRequestHandler<GetGalsaRoSupPurchaseOrderMListQuery, Envelope<GetGalsaRoSupPurchaseOrderMListResponse>>
    {
        /// <summary>
        /// Only consulted to check setup and to obtain the current connection's ID.
        /// </summary>
        private readonly IWelroNiaService _WelroNiaService;
        /// <summary>
        /// Invoked only when the database block throws.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the "MultiTenantSharedDbConnection" connection string. The request does not
        /// choose the database.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoSupPurchaseOrderMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _WelroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSupPurchaseOrderMListResponse>> Handle(GetGalsaRoSupPurchaseOrderMListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objHelper = new ObjectHelper();

            try
            {
                // The request's ConnectionID is passed straight through. The validator is what
                // rejects an empty value.
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _WelroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // Not being set up is reported as success with an empty SupPOMList and a default
                // SyncedDate of DateTime.MinValue. Callers must read CheckWelroNiaSetup to tell
                // this apart from an empty result.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    GetGalsaRoSupPurchaseOrderMListResponse response = new GetGalsaRoSupPurchaseOrderMListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupPOMList = new List<GalsaRoSupPOM>()
                    };

                    return Envelope<GetGalsaRoSupPurchaseOrderMListResponse>.Result.Ok(response);
                }

                // Without CurrentConnection there is no AcWelroNiaConnectionID to send, so the
                // request is answered with BadRequest.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupPurchaseOrderMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Declared outside the inner try so that the response below can use it.
                List<GalsaRoSupPOM> processSPOMList = new List<GalsaRoSupPOM>();
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // ReadCommitted is applied to every statement in the scope. The two-minute
                    // Timeout aborts the transaction if the scope stays open longer.
                    var transactionOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    };

                    // TransactionScopeAsyncFlowOption.Enabled is needed because the scope spans an
                    // await. Without it, disposing the scope after resuming on another thread
                    // would throw.
                    using var tranScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);
                    using var sqlConnection = new SqlConnection(connectionString);

                    // Opening inside the scope enlists this connection in the ambient transaction.
                    sqlConnection.Open();

                    // Six positional arguments, one more than the list-for-GRR procedure:
                    // @IsForGRR comes fourth.
                    string storeProcedure = "EXEC DYM_GetSupPurchaseOrderMList @ConnectionID, @LocationID, @SupplierID, @IsForGRR, @IsFilterStockDepartment, @FilterStockDepartmentID";

                    Dapper.DynamicParameters parameters = new Dapper.DynamicParameters();
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    parameters.Add("@LocationID", request.LocationID, DbType.String);
                    parameters.Add("@SupplierID", request.SupplierID, DbType.String);
                    // FilterForGRR false sends "N", and true sends "Y". How the procedure applies
                    // it lies beyond this handler.
                    parameters.Add("@IsForGRR", request.FilterForGRR ? 'Y' : 'N', DbType.String);
                    parameters.Add("@IsFilterStockDepartment", request.IsFilterStockDepartment ? 'Y' : 'N', DbType.String);
                    // If the caller leaves the department filter unset, "" is sent. It is passed
                    // even when IsFilterStockDepartment is false.
                    parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID, DbType.String);

                    // The third argument is the transaction (null, so the ambient scope applies).
                    // The fourth is the 500-second command timeout. Columns are matched to
                    // GalsaRoSupPOM properties by name.
                    var spResult = await sqlConnection.QueryAsync<GalsaRoSupPOM>(storeProcedure, parameters, null, 500);
                    // Only the listed columns survive. A new property on GalsaRoSupPOM must also
                    // be copied here.
                    processSPOMList = spResult.Select(item =>
                    {
                        return new GalsaRoSupPOM
                        {
                            AcSupPurchaseOrderMID = item.AcSupPurchaseOrderMID,
                            DocumentDate = item.DocumentDate,
                            RefDocumentNo = item.RefDocumentNo,
                            AcSupplierID = item.AcSupplierID,
                            AcSupplierName = item.AcSupplierName,
                            DeliveryDate = item.DeliveryDate,
                            AcLocationID = item.AcLocationID,
                            AcStockDepartmentID = item.AcStockDepartmentID,
                            DocumentMID = item.DocumentMID,
                            ItemTotalPriceWithGST = item.ItemTotalPriceWithGST,
                            ItemCurrencyRate = item.ItemCurrencyRate,
                            ItemLocalTotalPriceWithGST = item.ItemLocalTotalPriceWithGST,
                        };
                    }).ToList();

                    sqlConnection.Close();
                    // Marks the scope to commit on disposal. An exception before this point means
                    // rollback.
                    tranScope.Complete();
                }
                catch (Exception ex)
                {
                    // A failure here is logged and returned as a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupPOMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // The exception and the request are each serialized to JSON for the log. The
                    // caller receives only ex.Message.
                    return Envelope<GetGalsaRoSupPurchaseOrderMListResponse>.Result.ServerError(ex.Message);
                }

                // Reached only after the inner try succeeded, so processSPOMList holds the mapped
                // rows.
                GetGalsaRoSupPurchaseOrderMListResponse response2 = new GetGalsaRoSupPurchaseOrderMListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPOMList = processSPOMList,
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetGalsaRoSupPurchaseOrderMListResponse>.Result.Ok(response2);
            }
            catch (Exception ex)
            {
                // A throw from LogExceptionError in the inner catch also ends up here, unlogged.
                return Envelope<GetGalsaRoSupPurchaseOrderMListResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// FilterForGRR and IsFilterStockDepartment default to false, so both flags go out as "N"
    /// unless set.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListQuery : IRequest<Envelope<GetGalsaRoSupPurchaseOrderMListResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string SupplierID { get; set; }
        public bool FilterForGRR { get; set; } = false;
        public bool IsFilterStockDepartment { get; set; } = false;
        public string FilterStockDepartmentID { get; set; } = "";
    }

    /// <summary>
    /// SupPOMList is initialised to an empty list. Both handler paths also assign it explicitly.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoSupPOM> SupPOMList { get; set; } = new List<GalsaRoSupPOM>();
    }

    /// <summary>
    /// One procedure row. DeliveryDate and DocumentDate are non-nullable, so a NULL in those
    /// columns cannot map into them.
    /// </summary>
    public class GalsaRoSupPOM
    {
        public string AcSupPurchaseOrderMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string RefDocumentNo { get; set; }
        public string AcSupplierID { get; set; }
        public string AcSupplierName { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string AcLocationID { get; set; }
        public string AcStockDepartmentID { get; set; }
        public string DocumentMID { get; set; }

        /// <summary>
        /// Each amount keeps a 0 default and is copied without any calculation.
        /// ItemLocalTotalPriceWithGST is taken as returned, not derived from the rate here.
        /// </summary>
        private decimal _itemTotalPriceWithGST = 0;
        public decimal ItemTotalPriceWithGST
        {
            get
            {

                return _itemTotalPriceWithGST;
            }
            set
            {

                _itemTotalPriceWithGST = value;
            }
        }

        private decimal _itemCurrencyRate = 0;
        public decimal ItemCurrencyRate
        {
            get
            {

                return _itemCurrencyRate;
            }
            set
            {

                _itemCurrencyRate = value;
            }
        }

        private decimal _itemLocalTotalPriceWithGST = 0;
        public decimal ItemLocalTotalPriceWithGST
        {
            get
            {

                return _itemLocalTotalPriceWithGST;
            }
            set
            {

                _itemLocalTotalPriceWithGST = value;
            }
        }
    }

    /// <summary>
    /// Only ConnectionID is checked. Empty or null LocationID and SupplierID pass validation.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseOrderMListQuery>
    {
        public GetGalsaRoSupPurchaseOrderMListQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
