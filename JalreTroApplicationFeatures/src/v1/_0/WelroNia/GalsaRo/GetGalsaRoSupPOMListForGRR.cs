/*
 * Answers a query for a supplier's purchase-order rows, filtered by location and optionally by
 * stock department, and wraps the outcome in an Envelope result. The handler first asks
 * IWelroNiaService whether the connection given in the request is set up. It then runs
 * DYM_GetSupPurchaseOrderMListForGRR against the database named by the
 * "MultiTenantSharedDbConnection" connection string, passing the checked connection's ID as a
 * parameter. Each returned row is copied into a fresh GalsaRoSupPOMForGRR. The validator requires
 * only a non-empty ConnectionID.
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
    /// Handles the query for a supplier's purchase orders for goods receipt. Setup problems return
    /// early. Database failures are logged and answered with a server error.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListForGRRHandler : IRequestHandler<GetGalsaRoSupPurchaseOrderMListForGRRQuery, Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>>
    {
        /// <summary>
        /// Used only for the setup check at the start of Handle.
        /// </summary>
        private readonly IWelroNiaService _WelroNiaService;
        /// <summary>
        /// Used only in the inner catch, so failures outside the database block are never logged.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// None of the dependencies is null-checked here. A null one surfaces later inside Handle's
        /// outer try and comes back as a ServerError.
        /// </summary>
        public GetGalsaRoSupPurchaseOrderMListForGRRHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _WelroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>> Handle(GetGalsaRoSupPurchaseOrderMListForGRRQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objHelper = new ObjectHelper();

            try
            {
                // If the service returned null, the property read below would throw. The outer
                // catch would then turn that into a ServerError.
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _WelroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // An unset connection is not treated as an error. It returns Ok with an empty
                // list, and SyncedDate keeps default(DateTime), i.e. DateTime.MinValue.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    GetGalsaRoSupPurchaseOrderMListForGRRResponse response = new GetGalsaRoSupPurchaseOrderMListForGRRResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupPOMListForGRR = new List<GalsaRoSupPOMForGRR>()
                    };

                    return Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>.Result.Ok(response);
                }

                // The stored procedure needs CurrentConnection.AcWelroNiaConnectionID, so a
                // missing connection is rejected as a BadRequest before any database work.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Declared outside the inner try so that the response below can use it.
                List<GalsaRoSupPOMForGRR> processSPOMList = new List<GalsaRoSupPOMForGRR>();
                // The database is chosen by configuration, not by the request. Tenancy is carried
                // only by the @ConnectionID parameter.
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // This two-minute limit bounds the whole transaction scope. It is separate
                    // from the 500-second command timeout given to QueryAsync below.
                    var transactionOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    };

                    // The scope is created before the connection so that Open enlists in it. With
                    // TransactionScopeOption.Required, an existing ambient transaction is joined
                    // instead. Async flow is enabled so the ambient transaction survives the await
                    // on QueryAsync. The using declarations dispose the connection first and the
                    // scope last.
                    using var tranScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);
                    using var sqlConnection = new SqlConnection(connectionString);

                    sqlConnection.Open();

                    // The arguments bind by position in this EXEC text. Their names must match the
                    // parameters.Add calls below.
                    string storeProcedure = "EXEC DYM_GetSupPurchaseOrderMListForGRR @ConnectionID, @LocationID, @SupplierID, @IsFilterStockDepartment, @FilterStockDepartmentID";

                    Dapper.DynamicParameters parameters = new Dapper.DynamicParameters();
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    parameters.Add("@LocationID", request.LocationID, DbType.String);
                    parameters.Add("@SupplierID", request.SupplierID, DbType.String);
                    // The flag is sent as a one-character string, so true becomes "Y" and false
                    // becomes "N".
                    parameters.Add("@IsFilterStockDepartment", request.IsFilterStockDepartment ? 'Y' : 'N', DbType.String);
                    // This defaults to "" on the query, so an unset filter is sent as an empty
                    // string rather than NULL.
                    parameters.Add("@FilterStockDepartmentID", request.FilterStockDepartmentID, DbType.String);

                    // The arguments are: no explicit transaction (the ambient scope applies) and a
                    // 500-second command timeout. Dapper maps result columns to properties by
                    // name. Columns with no matching property are ignored, and unmatched
                    // properties keep their defaults.
                    var spResult = await sqlConnection.QueryAsync<GalsaRoSupPOMForGRR>(storeProcedure, parameters,null, 500);
                    // Each row is copied field by field. A column added to GalsaRoSupPOMForGRR
                    // must also be added here, or it is dropped from the response.
                    processSPOMList = spResult.Select(item =>
                    {
                        return new GalsaRoSupPOMForGRR
                        {
                            AcSupPurchaseOrderMID = item.AcSupPurchaseOrderMID,
                            DocumentDate = item.DocumentDate,
                            DeliveryDate = item.DeliveryDate,
                            RefDocumentNo = item.RefDocumentNo,
                            AcSupplierID = item.AcSupplierID,
                            AcSupplierName = item.AcSupplierName,
                            AcLocationID = item.AcLocationID,
                            AcStockDepartmentID = item.AcStockDepartmentID,
                            DocumentMID = item.DocumentMID,
                            ItemTotalPriceWithGST = item.ItemTotalPriceWithGST,
                            TotalMatchAmount = item.TotalMatchAmount,
                            BalanceAmount = item.BalanceAmount,
                        };
                    }).ToList();

                    sqlConnection.Close();
                    // Complete only marks the scope for commit, which happens when it is disposed.
                    // Any exception before this line disposes the scope without Complete, and the
                    // transaction rolls back.
                    tranScope.Complete();
                }
                catch (Exception ex)
                {
                    // The error is logged and returned as a server error. If logging itself throws,
                    // the outer catch turns that into a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupPOMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>.Result.ServerError(ex.Message);
                }

                GetGalsaRoSupPurchaseOrderMListForGRRResponse response2 = new GetGalsaRoSupPurchaseOrderMListForGRRResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPOMListForGRR = processSPOMList,
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>.Result.Ok(response2);
            }
            catch (Exception ex)
            {
                // Catches failures from the setup check, from reading configuration, from building
                // the response, or from the logging call itself. None of these is logged.
                return Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// Only ConnectionID is validated. LocationID and SupplierID go to the procedure as given, null
    /// included.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListForGRRQuery : IRequest<Envelope<GetGalsaRoSupPurchaseOrderMListForGRRResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string SupplierID { get; set; }
        public bool IsFilterStockDepartment { get; set; } = false;
        public string FilterStockDepartmentID { get; set; } = "";
    }

    public class GetGalsaRoSupPurchaseOrderMListForGRRResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Set to DateTime.UtcNow only on the success path.
        /// </summary>
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoSupPOMForGRR> SupPOMListForGRR { get; set; } = new List<GalsaRoSupPOMForGRR>();
    }

    /// <summary>
    /// One row from DYM_GetSupPurchaseOrderMListForGRR. The handler fills it twice: first Dapper
    /// maps the row, then the Select copy builds a new instance.
    /// </summary>
    public class GalsaRoSupPOMForGRR
    {
        public string AcSupPurchaseOrderMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string RefDocumentNo { get; set; }
        public string AcSupplierID { get; set; }
        public string AcSupplierName { get; set; }
        public string AcLocationID { get; set; }
        public string AcStockDepartmentID { get; set; }
        public string DocumentMID { get; set; }

        /// <summary>
        /// The decimal amounts use plain backing fields initialised to 0. A column the procedure
        /// does not return therefore reads as 0, not as an error.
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

        private decimal _totalMatchAmount = 0;
        public decimal TotalMatchAmount
        {
            get
            {

                return _totalMatchAmount;
            }
            set
            {

                _totalMatchAmount = value;
            }
        }

        private decimal _balanceAmount = 0;
        public decimal BalanceAmount
        {
            get
            {

                return _balanceAmount;
            }
            set
            {

                _balanceAmount = value;
            }
        }
    }

    /// <summary>
    /// CascadeMode.Stop ends the ConnectionID rule at its first failure. The message nests the
    /// formatted WelroNia_ConnectionID text, with " ID" substituted, inside Item_IsRequired.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMListForGRRQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseOrderMListForGRRQuery>
    {
        public GetGalsaRoSupPurchaseOrderMListForGRRQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
