/*
 * Compares stock adjustment documents between the ERP and GalsaRo for one connection and date
 * range, and returns them grouped per document. The handler first checks the WelroNia setup for
 * the connection, then reads that connection's system setting for stock department control, and
 * then runs a stored procedure on the shared database. That procedure returns one flat row per
 * document line, carrying both sides' values and "Y"/"N" mismatch flags. The rows are folded into
 * one CompareResponseStockAdjustment per DocumentMID, holding its line details and running totals,
 * and returned inside an Envelope. Exceptions raised in Handle are caught, logged together with
 * the serialized request, and returned as a server error envelope.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Dapper.SqlMapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CompareStockAdjustmentListHandler : IRequestHandler<CompareStockAdjustmentListCommand, Envelope<CompareStockAdjustmentListResponse>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public CompareStockAdjustmentListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// The setup check must run first because its CurrentConnection supplies the connection ID
        /// used both by the settings lookup and by the stored procedure parameter.
        /// </summary>
        public async Task<Envelope<CompareStockAdjustmentListResponse>> Handle(CompareStockAdjustmentListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var UserId = _httpContextAccessor.GetUserId();

                // Process 30 - Read GalsaRo_Setup for current Connection details
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // A missing setup is not treated as an error: the caller gets Ok with the setup
                // details and an empty list, so it can show the setup state.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CompareStockAdjustmentListResponse>.Result.Ok(new CompareStockAdjustmentListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        CompareList = new(),
                    });
                }

                // When setup exists but has no current connection, the handler stops here, because
                // every later step dereferences CurrentConnection.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CompareStockAdjustmentListResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
                }


                // If no settings row exists, syssetting is null, and the ?. together with == true
                // turns that into false, so stock department control is reported as off.
                var syssetting = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
                bool isEnableStockControlByStockDepartment = syssetting?.IsEnableStockControlByStockDepartment == true;


                // Process 40 - use Store Procedure to retrieve based on Date Range
                string sharedConnString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // The connection uses the shared multi-tenant connection string from configuration
                // rather than the DbContext. Rows are narrowed to this tenant only by the
                // @ConnectionID parameter passed below.
                using (SqlConnection sqlconn = new SqlConnection(sharedConnString))
                {

                    // The connection is opened outside the inner try. A failure to open therefore
                    // falls through to the outer catch and is logged under "Handle", not as a
                    // database error.
                    await sqlconn.OpenAsync();

                    DynamicParameters param = new DynamicParameters();
                    // ConnectionID is sent explicitly as a string type, while Dapper infers the
                    // types of the two date parameters from the request values.
                    param.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);
                    param.Add("@StartDate", request.StartDate);
                    param.Add("@EndDate", request.EndDate);

                    // Dapper's commandTimeout is in seconds, so 1000 lets the procedure run for
                    // about 16.7 minutes before a SqlException is raised.
                    try
                    {
                        // 1. Execute the Stored Procedure via Dapper
                        var results = await sqlconn.QueryAsync<ExecCompareResponseStockAdjustment>(
                        "WelroNia_CompareStockAdjustmentList",
                        param,
                        commandTimeout: 1000,
                        commandType: System.Data.CommandType.StoredProcedure
                        );

                        // --- STEP 2: MAP / GROUP FLAT DATA TO NESTED HIERARCHY ---
                        var flatData = results.ToList();

                        // Groups keep the order in which each DocumentMID first appears. Each row
                        // does a linear search over all groups, so the cost grows with rows times
                        // documents.
                        var groupedData = new List<CompareResponseStockAdjustment>();

                        // Rows for one document need not be adjacent. Rows M1/L1, M2/L1, M1/L2
                        // give two groups in the order M1, M2, where M1 has two details and M2 has
                        // one.
                        foreach (var details in flatData)
                        {
                            // Find if the MID already exists in our grouped collection
                            var existingMid = groupedData.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();

                            // Only the first row of a document takes the else branch. Later rows
                            // only add a detail and update the totals and the match flag.
                            if (existingMid != null)
                            {
                                // Add the detail item to the existing Master group
                                existingMid.DetailsList.Add(CompareResponseDetailsStockAdjustment.MapFromEntity(details));
                                // Totals add up across all rows of the document. For rows with ERP
                                // 5 and 3 and GalsaRo 5 and 0, TotalQtyERP is 8 and
                                // TotalQtyGalsaRo is 5.
                                existingMid.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                                existingMid.TotalQtyERP += details.ERP_Quantity;
                                // Merged rows count as present in GalsaRo only when the flag is
                                // exactly "N". For a document with three rows, one flagged "Y",
                                // TotalItemERP ends at 3 and TotalItemGalsaRo at 2.
                                if (details.IsMissingInGalsaRo == "N") existingMid.TotalItemGalsaRo += 1;
                                // In this branch IsAllMatch can only change from true to false.
                                // The stock department IDs are not compared again here, so the
                                // department match is settled by the document's first row.
                                if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y" || details.IsTypeMismatch == "Y") existingMid.IsAllMatch = false;   // at least something not match
                                existingMid.TotalItemERP += 1;
                            }
                            else
                            {
                                // Create a new Master group and instantiate its Details collection
                                var newMidGroup = CompareResponseStockAdjustment.MapFromEntity(details, request.ConnectionID, isEnableStockControlByStockDepartment);
                                // The new group already holds this row as its first detail, with
                                // totals for that row, so the row is not added again.
                                groupedData.Add(newMidGroup);
                            }
                        }

                        var response = new CompareStockAdjustmentListResponse
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                            CompareList = groupedData
                        };

                        // 2. Return Success
                        return Envelope<CompareStockAdjustmentListResponse>.Result.Ok(response);
                    }
                    catch (SqlException sqlEx)
                    {
                        // A SqlException from running the procedure or reading its rows is logged
                        // under its own operation name, and its message is passed back to the
                        // caller.
                        await _exceptionLogService.LogExceptionError("Compare Stock Adjustment - Database Error", "ExecuteCompareStockAdjustmentList", JsonConvert.SerializeObject(sqlEx, Formatting.None), JsonConvert.SerializeObject(request, Formatting.None));
                        return Envelope<CompareStockAdjustmentListResponse>.Result.ServerError("Database operation failed: " + sqlEx.Message, IsShowContactSupport: false);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception raised during execution or grouping is logged and
                        // reported with the same message prefix.
                        await _exceptionLogService.LogExceptionError("Compare Stock Adjustment", "Handle", JsonConvert.SerializeObject(ex, Formatting.None), JsonConvert.SerializeObject(request, Formatting.None));
                        return Envelope<CompareStockAdjustmentListResponse>.Result.ServerError("Database operation failed: " + ex.Message, IsShowContactSupport: false);
                    }

                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the setup check, the settings read and the opening of the
                // connection.
                await _exceptionLogService.LogExceptionError("Compare Stock Adjustment", "Handle", JsonConvert.SerializeObject(ex, Formatting.None), JsonConvert.SerializeObject(request, Formatting.None));
                return Envelope<CompareStockAdjustmentListResponse>.Result.ServerError("Database operation failed: " + ex.Message, IsShowContactSupport: false);
            }
        }
    }

    /// <summary>
    /// The setup response is included on both Ok paths, so the caller can tell "not set up" apart
    /// from "no documents in range".
    /// </summary>
    public class CompareStockAdjustmentListResponse
    {
        public JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }

        /// <summary>
        /// This list is empty both when WelroNia is not set up and when the procedure returns no
        /// rows.
        /// </summary>
        public List<CompareResponseStockAdjustment> CompareList { get; set; }
    }

    /// <summary>
    /// Base on DocumentMID will go through all document details for match
    /// </summary>
    public class CompareResponseStockAdjustment
    {
        /// <summary>
        /// DocumentMID is the grouping key. Every field except the details and totals is taken from
        /// the document's first row.
        /// </summary>
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }

        public bool IsPendingApproval { get; set; } = false;
        /// <summary>
        /// This value is copied from the connection's system setting, so it is the same for every
        /// document in one response.
        /// </summary>
        public bool IsEnableStockDepartmentControl { get; set; } = false;
        /// <summary>
        /// The default is false, but MapFromEntity always sets it, and merged rows can only clear
        /// it.
        /// </summary>
        public bool IsAllMatch { get; set; } = false;
        public string ConnectionID { get; set; }
        /// <summary>
        /// Both department IDs come from the first row only; the department values on later rows
        /// are never read.
        /// </summary>
        public string StockDepartmentIDERP { get; set; }
        public string StockDepartmentIDGalsaRo { get; set; }


        public List<CompareResponseDetailsStockAdjustment> DetailsList { get; set; } = new();



        /// <summary>
        /// TotalItemERP counts every row of the document. TotalItemGalsaRo counts only the rows
        /// treated as present in GalsaRo.
        /// </summary>
        public int TotalItemERP { get; set; } = 0;
        public int TotalItemGalsaRo { get; set; } = 0;

        public decimal TotalQtyERP { get; set; } = 0;
        public decimal TotalQtyGalsaRo { get; set; } = 0;

        /// <summary>
        /// If the first row has all flags "N" and both department IDs are "A", IsAllMatch is true.
        /// If the GalsaRo department is "B", it is false. Two null department IDs compare equal.
        /// </summary>
        public static CompareResponseStockAdjustment MapFromEntity(ExecCompareResponseStockAdjustment details, string ConnectionID, bool isEnableStockDepartmentControl = false)
        {
            // The list starts with this single row, so the Where/Any test below only checks this
            // row's three flags.
            List<CompareResponseDetailsStockAdjustment> detailsList = new List<CompareResponseDetailsStockAdjustment>
    {
        CompareResponseDetailsStockAdjustment.MapFromEntity(details)
    };
            return new CompareResponseStockAdjustment
            {
                DocumentMID = details.DocumentMID,
                DocumentDate = details.DocumentDate,
                IsAllMatch = !detailsList.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y" || x.IsTypeMismatch == "Y").Any() && (details.ERP_StockDepartmentID == details.GalsaRo_StockDepartmentID),
                IsPendingApproval = details.IsPendingApproval,
                IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
                ConnectionID = ConnectionID,

                StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
                StockDepartmentIDERP = details.ERP_StockDepartmentID,

                DetailsList = detailsList,

                TotalItemERP = 1,
                TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,

                TotalQtyGalsaRo = details.GalsaRo_Quantity,
                TotalQtyERP = details.ERP_Quantity
            };
        }

    }

    /// <summary>
    /// Represents one document line, copied field by field from a procedure row. Nothing is
    /// computed here, and QuantityDifference is taken as the procedure returned it.
    /// </summary>
    public class CompareResponseDetailsStockAdjustment
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public int ItemNo { get; set; }
        /// <summary>
        /// StockID and StockUOMID are taken from the ERP side of the row only.
        /// </summary>
        public string StockID { get; set; }
        public string StockUOMID { get; set; }
        public decimal QuantityERP { get; set; } = 0;
        public decimal QuantityGalsaRo { get; set; } = 0;
        public decimal QuantityDifference { get; set; } = 0;
        /// <summary>
        /// MapFromEntity replaces these "Y" defaults with the row's own flag values, which may be
        /// other strings or null.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public string TypeIDERP { get; set; }
        public string TypeIDGalsaRo { get; set; }
        public string IsTypeMismatch { get; set; } = "Y";

        public static CompareResponseDetailsStockAdjustment MapFromEntity(ExecCompareResponseStockAdjustment details)
        {
            return new CompareResponseDetailsStockAdjustment
            {
                DocumentMID = details.DocumentMID,
                DocumentDID = details.DocumentDID,
                ItemNo = details.ItemNo,
                StockID = details.ERP_StockID,
                StockUOMID = details.ERP_UOM,
                QuantityERP = details.ERP_Quantity,
                QuantityGalsaRo = details.GalsaRo_Quantity,
                QuantityDifference = details.QuantityDifference,
                IsMissingInGalsaRo = details.IsMissingInGalsaRo,
                IsQuantityMismatch = details.IsQuantityMismatch,
                TypeIDERP = details.ERP_TypeID,
                TypeIDGalsaRo = details.GalsaRo_TypeID,
                IsTypeMismatch = details.IsTypeMismatch
            };
        }
    }
}
