/*
 * Compares supplier purchase orders over a date range, and also provides a line-item DTO for goods
 * return notes and a validator for its query. The handler first asks IWelroNiaService whether
 * setup is complete. It then reads the stock-department flag from the settings for the current
 * connection and runs a stored procedure with Dapper on the shared tenant database. The flat
 * result rows are grouped by DocumentMID into one CompareResponsePurchaseOrder per document, with
 * running totals and a match flag. Failures are logged through ExceptionLogService and returned as
 * ServerError envelopes rather than thrown.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Newtonsoft.Json;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// One line of a goods return note. IsMatch, MatchType, MatchDocumentNo and MatchItemNo default
    /// to false, empty strings and 0, so a newly built row counts as unmatched until these are set.
    /// </summary>
    public class SupGoodsReturnNoteDERP
    {
        public int ItemNo { get; set; } = 0;
        public string? DocumentDID { get; set; }
        public string? DocumentMID { get; set; }
        public string? StockID { get; set; }
        public string? UnitID { get; set; }
        public string? StockBarcode { get; set; }
        decimal _quantity;
        public decimal Quantity
        {
            get => _quantity;
            set => _quantity = value;
        }
        public string? Remark { get; set; }
        public DateTime? PostDate { get; set; }
        public bool IsMatch { get; set; } = false;
        public string? MatchType { get; set; } = "";
        public string? MatchDocumentNo { get; set; } = "";
        public int MatchItemNo { get; set; } = 0;
        public string? ConcurrencyStamp { get; set; }
        /// <summary>
        /// Copies each field of the entity line one to one. DocumentMID comes from the note's M ID
        /// and DocumentDID from its D ID, so all lines of one note share a DocumentMID.
        /// </summary>
        public static SupGoodsReturnNoteDERP MapFromEntity(AcWelroNiaSupGoodsReturnNoteD documentD)
        {
            return new SupGoodsReturnNoteDERP
            {
                DocumentMID = documentD.AcWelroNiaSupGoodsReturnNoteMID,
                DocumentDID = documentD.AcWelroNiaSupGoodsReturnNoteDID,
                StockID = documentD.AcDYMStockID,
                UnitID = documentD.AcDYMUOMID,
                StockBarcode = documentD.StockBarcode,
                Quantity = documentD.Quantity,
                ItemNo = documentD.ItemNo,
                Remark = documentD.Remark,
                PostDate = documentD.PostDate,
                IsMatch = documentD.IsMatch,
                MatchType = documentD.MatchType,
                MatchDocumentNo = documentD.MatchDocumentNo,
                MatchItemNo = documentD.MatchItemNo,
                ConcurrencyStamp = documentD.ConcurrencyStamp
            };
        }
    }

    /// <summary>
    /// CascadeMode.Stop ends the ConnectionID rule at its first failure. Since NotEmpty is the only
    /// check, a null or empty ConnectionID gives exactly one message, built by putting the
    /// connection ID label plus " ID" into the Item_IsRequired text.
    /// </summary>
    public class GetSupGoodsReturnNoteQueryValidator : AbstractValidator<GetSupGoodsReturnNoteQuery>
    {
        public GetSupGoodsReturnNoteQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }

    public class CompareSupPurchaseOrderListCommand : IRequest<Envelope<CompareSupPurchaseOrderListResponse>>
    {
        public string? ConnectionID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class CompareSupPurchaseOrderListHandler : IRequestHandler<CompareSupPurchaseOrderListCommand, Envelope<CompareSupPurchaseOrderListResponse>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public CompareSupPurchaseOrderListHandler(IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<CompareSupPurchaseOrderListResponse>> Handle(CompareSupPurchaseOrderListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // When the setup is not complete, the result is Ok with an empty list rather than
                // an error. The caller must read CheckWelroNiaSetup to tell this apart from a
                // range that has no documents.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CompareSupPurchaseOrderListResponse>.Result.Ok(new CompareSupPurchaseOrderListResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        CompareList = new List<CompareResponsePurchaseOrder>()
                    });
                }

                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CompareSupPurchaseOrderListResponse>.Result.BadRequest(
                        string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection),
                        IsShowContactSupport: false);
                }
                else
                {
                    // If no settings row exists for the connection, FirstOrDefaultAsync returns
                    // null and the flag below stays false.
                    var sysSettings = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();

                    var isEnableStockControlByStockDepartment = false;
                    if (sysSettings != null)
                    {
                        isEnableStockControlByStockDepartment = sysSettings.IsEnableStockControlByStockDepartment;
                    }

                    // This query does not go through _dbContext. It uses a separate SqlConnection
                    // on the configured MultiTenantSharedDbConnection string.
                    var connectionTenant = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                    // The using block disposes the connection on every exit, including the returns
                    // inside the catch blocks.
                    using (var connection = new SqlConnection(connectionTenant))
                    {
                        // OpenAsync sits outside the inner try. A failure to connect is therefore
                        // caught by the outer catch and logged under "Handle", not as a database
                        // error.
                        await connection.OpenAsync();

                        var parameters = new DynamicParameters();
                        // The procedure gets the ID of the connection that the setup check
                        // resolved, while the mapping below receives request.ConnectionID as sent
                        // by the caller.
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);
                        parameters.Add("@StartDate", request.StartDate);
                        parameters.Add("@EndDate", request.EndDate);

                        try
                        {
                            // Dapper reads commandTimeout in seconds, so the procedure may run for
                            // up to 1000 seconds. ToList loads every row before grouping starts.
                            var execDetailsList = (await connection.QueryAsync<ExecCompareResponsePurchaseOrder>(
                                     "WelroNia_CompareSupPurchaseOrderList",
                                     parameters,
                                     commandType: System.Data.CommandType.StoredProcedure, commandTimeout: 1000)).ToList();

                            var mappedList = new List<CompareResponsePurchaseOrder>();

                            foreach (var details in execDetailsList)
                            {
                                // Rows are grouped by looking each DocumentMID up in the list
                                // built so far, not by being next to each other. Rows of one
                                // document therefore need not arrive in sequence, and the list
                                // keeps the order in which each document first appears.
                                var exist = mappedList.Where(x => x.DocumentMID == details.DocumentMID).FirstOrDefault();

                                if (exist != null)
                                {
                                    // Only second and later rows of a document reach this branch.
                                    // The totals grow from whatever
                                    // CompareResponsePurchaseOrder.MapFromEntity set for the first
                                    // row. For example, if the first row gave TotalQtyERP 5 and
                                    // the next row has ERP_Quantity 3, TotalQtyERP becomes 8.
                                    exist.DetailsList.Add(CompareResponseDetailsPurchaseOrder.MapFromEntity(details));
                                    exist.TotalQtyGalsaRo += details.GalsaRo_Quantity;
                                    exist.TotalQtyERP += details.ERP_Quantity;
                                    // Only the exact value "N" counts as present in GalsaRo. Null
                                    // or any other value adds nothing to TotalItemGalsaRo.
                                    if (details.IsMissingInGalsaRo == "N")
                                    {
                                        exist.TotalItemGalsaRo += 1;
                                    }
                                    // Once any later row is flagged "Y" for a missing GalsaRo row,
                                    // a quantity mismatch or a match-document mismatch, IsAllMatch
                                    // becomes false and nothing here sets it back to true. Null or
                                    // "N" flags leave it unchanged.
                                    if (details.IsMissingInGalsaRo == "Y" || details.IsQuantityMismatch == "Y" || details.IsMatchDocMismatch == "Y")
                                    {
                                        exist.IsAllMatch = false;
                                    }
                                    // Every row counts as an ERP item, including rows that are
                                    // missing in GalsaRo.
                                    exist.TotalItemERP += 1;
                                }
                                else
                                {
                                    // The first row of a document starts its group. Its own flags
                                    // and quantities are handled only by MapFromEntity, not by the
                                    // accumulation code above.
                                    var newItem = CompareResponsePurchaseOrder.MapFromEntity(details, request.ConnectionID, isEnableStockControlByStockDepartment);

                                    mappedList.Add(newItem);
                                }
                            }


                            // If the procedure returns no rows, CompareList is empty and the
                            // result is still Ok, like the result when setup is incomplete.
                            var response = new CompareSupPurchaseOrderListResponse
                            {
                                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                                CompareList = mappedList
                            };

                            return Envelope<CompareSupPurchaseOrderListResponse>.Result.Ok(response);
                        }
                        catch (SqlException sqlEx)
                        {
                            await _exceptionLogService.LogExceptionError("Compare Purchase Order - Database Error", "ExecuteComparePurchaseOrderList", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));

                            return Envelope<CompareSupPurchaseOrderListResponse>.Result.ServerError(
                                $"Database operation failed: {sqlEx.Message}",
                                IsShowContactSupport: false);
                        }
                        catch (Exception ex)
                        {
                            await _exceptionLogService.LogExceptionError("Compare Purchase Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                            return Envelope<CompareSupPurchaseOrderListResponse>.Result.ServerError(
                                $"Database operation failed: {ex.Message}",
                                IsShowContactSupport: false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as the setup check, the settings
                // query or opening the connection. Both the exception and the request are
                // serialized to JSON for the log.
                await _exceptionLogService.LogExceptionError("Compare Purchase Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<CompareSupPurchaseOrderListResponse>.Result.ServerError(
                    $"Database operation failed: {ex.Message}",
                    IsShowContactSupport: false);
            }
        }
    }

    /// <summary>
    /// CheckWelroNiaSetup is always filled when the list is returned, so callers can show the setup
    /// state next to the comparison.
    /// </summary>
    public class CompareSupPurchaseOrderListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Holds one entry per distinct DocumentMID. Its DetailsList contains the mapped rows that
        /// were added after the first row of that document.
        /// </summary>
        public List<CompareResponsePurchaseOrder> CompareList { get; set; }
    }
}
