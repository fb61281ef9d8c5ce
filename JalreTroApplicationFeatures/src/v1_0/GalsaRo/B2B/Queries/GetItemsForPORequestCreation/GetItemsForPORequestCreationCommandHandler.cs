/*
 * Gathers the data needed to start a purchase-order request for one vendor from a tenant's own SQL
 * Server database. Handle finds the tenant's configuration through the EF context, then runs
 * Dapper queries on fresh connections in a fixed order. The supplier header comes first, and its
 * CompanyID feeds the location query. Then, for each requested department, it reads the department
 * table and the vendor's items in that department, tagging each item with its level-2 and level-1
 * ancestor departments. Finally, rows of the same stock are folded into one detail carrying all
 * its UOMs, and any exception becomes a bare BadRequest.
 */
using Dapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemsForPORequestCreation
{
    public class GetItemsForPORequestCreationCommandHandler : IRequestHandler<GetItemsForPORequestCreationCommand, Envelope<GetItemsForPORequestCreationResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public GetItemsForPORequestCreationCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }
        public async Task<Envelope<GetItemsForPORequestCreationResponse>> Handle(GetItemsForPORequestCreationCommand request, CancellationToken cancellationToken)
        {
            try
            {
                GetItemsForPORequestCreationResponse response = new GetItemsForPORequestCreationResponse();

                var departmentsToFilter = new List<string>();
                // The master and detail list start empty, so the response has them even when the
                // queries add nothing; locationList stays null until the location query runs.
                response.poRequestMaster = new PORequestMaster();
                response.poRequestDetailList = new List<PORequestDetail>();

                // IDs match regardless of letter case. A missing configuration leaves
                // galsaroConfig null, so the first connection attempt throws and the catch returns
                // BadRequest.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                    dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                                    .FirstOrDefaultAsync(cancellationToken);


                // Process-wide System.Transactions flag that allows promotion to distributed
                // transactions; it is guarded because the setting is supported only on Windows.
                if (OperatingSystem.IsWindows())
                System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
                using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig!.GalsaroConStr)))
                {
                    // QueryFirstAsync throws when the supplier has no row, so an unknown
                    // VendorCode ends in BadRequest. The company and account columns come from the
                    // settings of company 'HQ', joined by a constant rather than through the
                    // supplier; if HQ has no settings row, CompanyID is null.
                    var result1 = await conn.QueryFirstAsync<PORequestMaster>($@"SELECT S.AcSupplierID As VendorCode, S.AcTermID As TermID, S.AcCurrencyID As CurrencyID ,C.CurrencyRate As CurrencyRate,CSS.AcCompanyID As CompanyID,CSS.AccountNoTradeCreditorControl As 'AccountNoTrade',AcAccountDepartmentID As 'AccountDepartmentID',AcAccountJobID As 'AccountJobID',AccountNoPurchaseDiscount As 'AccountNoDiscount',AccountNoPurchaseTax As 'AccountNoTax','SYSTEM' As PurchaseGroupMID FROM AcSupplier S LEFT JOIN AcCurrency C ON C.AcCurrencyID = S.AcCurrencyID LEFT JOIN AcCompany COM ON COM.AcCompanyID = 'HQ'LEFT JOIN AcCompanySystemSetting CSS ON COM.AcCompanyID = CSS.AcCompanyID WHERE AcSupplierID = @SupplierID ",
                            param: new { SupplierID = request.VendorCode });


                    if (result1 !=null )
                    {
                        response.poRequestMaster = result1;
                    }
                }

                using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig!.GalsaroConStr)))
                {
                    // This query must run after the master query because it needs the CompanyID
                    // found there. A null CompanyID matches no location, since AcCompanyID = NULL
                    // is never true, so the result is an empty list.
                    var result2 = await conn.QueryAsync<ItemInfo>($@"SELECT AcLocationID As ID, AcLocationDesc As Description FROM AcLocation WHERE AcCompanyID = @CompanyID ",
                             param: new { CompanyID = response.poRequestMaster.CompanyID });

                    if (result2 != null)
                    {
                        response.locationList = result2.ToList();
                    }
                }

                // Department IDs are used as given, without any tree flattening, so items are
                // searched only in the listed departments.
                foreach (var department in request.departmentList)
                {
                    string stockDepartment = string.Empty;
                    string rootStockDepartment = string.Empty;

                    using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig!.GalsaroConStr)))
                    {
                        // The whole department table is read again for each requested department,
                        // and both ancestor searches below walk this list in memory.
                        var result3 = await conn.QueryAsync<DepartmentInfo>($@"Select SD.AcStockDepartmentID AS DepartmentID, SD.AcStockDepartmentDesc AS Description, SD.AcStockDepartmentIDParentID AS DepartmentParentId, SD.NodeOrderNo AS Ordering, SD.NodeLevel AS NodeLevel FROM AcStockDepartment SD ");

                        if (result3 !=null )
                        {
                            // stockDepartment is the department itself if its NodeLevel is 2 or
                            // less, otherwise its nearest such ancestor; for example, level-3 D3
                            // under level-2 D2 gives D2. rootStockDepartment is the level-1
                            // ancestor above that.
                            var stock = await DepartmentLevel(department, result3.ToList());
                            stockDepartment = stock;

                            var rootStock = await RootDepartmentLevel(department, result3.ToList());
                            rootStockDepartment = rootStock;
                        }
                    }

                    using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig!.GalsaroConStr)))
                    {
                        // Returns one row per stock and UOM linked to this supplier in the
                        // department. LastCost is the price on the supplier's latest goods receipt
                        // for the stock. Ranking is per stock only, so just the UOM on that latest
                        // receipt takes its price, and other UOMs fall back to SupplierPrice.
                        // Last30Days and Last90Days sum received quantity times the receipt UOM's
                        // rate: 10 boxes at rate 12 received 20 days ago add 120 to both, and with
                        // no receipt in the window the sum is NULL. StockBalance sums rate times
                        // balance quantity per stock, UOM and company.
                        var result4 = await conn.QueryAsync<PORequestDetail>($@"SELECT SC.AcStockID As StockID, SC.StockDescription1 As Description, SC.AcStockUOMID AS UOMID, CASE WHEN A.Result IS NOT NULL THEN A.Result ELSE SSA.SupplierPrice END As LastCost, SC.StockPrice1 As Price, B.[30Days] As 'Last30Days', B.[90Days] As 'Last90Days', CSS.AccountNoPurchase As 'AccountNoItem',CSS.AccountNoServiceChargeGST As 'AccountNoGST', SC.StockUOMRate As 'StockUOMRate', C.Total As 'StockBalance', SC.StockIsGSTInclusive AS ItemIsGSTInclusive
                            FROM AcStockCompany SC 
                            LEFT JOIN AcStockSupplierAs SSA ON SC.AcStockID = SSA.AcStockID AND SC.AcStockUOMID = SSA.AcStockUOMID  
                            LEFT JOIN (
                            SELECT StockID, UOMID, Result, [date]
                                FROM (SELECT SGRND.AcStockID As StockID, SC.AcStockUOMID As UOMID, SGRND.ItemUnitPrice as 'Result', SGRNM.DocumentDate as 'date', RowRank = ROW_NUMBER() OVER (PARTITION BY SGRND.AcStockID ORDER BY SGRNM.DocumentDate DESC)
                                      FROM AcSupGoodsReceiveNoteD SGRND  
                                      LEFT JOIN AcSupGoodsReceiveNoteM SGRNM  ON SGRND.AcSupGoodsReceiveNoteMID = SGRNM.AcSupGoodsReceiveNoteMID  
                                      LEFT JOIN AcStockCompany SC ON SGRND.AcStockID = SC.AcStockID AND SGRND.AcStockUOMID = SC.AcStockUOMID
                                      WHERE SGRNM.AcSupplierID = @SupplierID) AS subquery
                                WHERE subquery.RowRank = 1
                            ) A ON A.StockID = SSA.AcStockID AND SSA.AcStockUOMID = A.UOMID
                            LEFT JOIN AcSupplier S ON S.AcSupplierID = SSA.AcSupplierID 
                            LEFT JOIN (
                            SELECT SGRND.AcStockID As StockID, 
                            sum(case when SGRNM.DocumentDate >= dateadd(day,-30,GETDATE()) then SGRND.ItemQuantity * R.StockUOMRate end) as [30Days],  
                            sum(case when SGRNM.DocumentDate >= dateadd(day,-90,GETDATE())  then SGRND.ItemQuantity * R.StockUOMRate end) as [90Days] 
                            FROM AcSupGoodsReceiveNoteD SGRND  
                            LEFT JOIN AcSupGoodsReceiveNoteM SGRNM  ON SGRND.AcSupGoodsReceiveNoteMID = SGRNM.AcSupGoodsReceiveNoteMID 
                            OUTER APPLY (SELECT TOP 1 SCR.StockUOMRate FROM AcStockCompany SCR WHERE SCR.AcStockID = SGRND.AcStockID AND SCR.AcStockUOMID = SGRND.AcStockUOMID) R 
                            WHERE SGRNM.AcSupplierID = @SupplierID GROUP BY SGRND.AcStockID 
                            ) B  ON B.StockID = SSA.AcStockID 
                            LEFT JOIN ( 
	                        SELECT SBC.AcStockID,  SBC.AcStockUOMID,  SBC.AcCompanyID, SUM(SC.StockUOMRate*SBC.BalanceQuantity) As Total 
	                        FROM AcStockBalanceCompany SBC  
	                        LEFT JOIN AcStockCompany SC ON SBC.AcStockID = SC.AcStockID AND SBC.AcStockUOMID = SC.AcStockUOMID GROUP BY SBC.AcStockID, SBC.AcStockUOMID, SBC.AcCompanyID
                            ) C  ON C.AcStockID = SC.AcStockID AND C.AcStockUOMID = SC.AcStockUOMID AND C.AcCompanyID = SC.AcCompanyID 
                            LEFT JOIN AcCompanySystemSetting CSS ON SC.AcCompanyID = CSS.AcCompanyID
                            WHERE SSA.AcSupplierID = @SupplierID
                            AND SC.AcStockDepartmentID = @DepartmentID
                            ORDER BY SC.StockDescription1 ",
                                param: new { SupplierID = request.VendorCode, DepartmentID = department });

                        if (result4 != null)
                        {
                            var ItemList = result4.ToList();
                            // Every item from this department carries the same two ancestor IDs
                            // computed above.
                            ItemList.ForEach(p => p.AcStockDepartmentID = stockDepartment);
                            ItemList.ForEach(p => p.AcRootStockDepartmentID = rootStockDepartment);

                            response.poRequestDetailList.AddRange(ItemList);
                        }

                    }
                }

                // At this point there is still one row per stock and UOM, possibly repeated across
                // departments. For each row, all rows of the same stock are grouped by UOM, cost
                // and rate into distinct UOM entries. UOM takes the entry with the lowest rate,
                // and UOMList holds all entries in rising rate order. For example, stock S1 with
                // PCS at rate 1 and BOX at rate 12 gets UOM PCS and UOMList [PCS, BOX].
                foreach (var detail in response.poRequestDetailList)
                {

                    var UOMlist = response.poRequestDetailList.Where(pd => pd.StockID == detail.StockID)
                        .GroupBy(i => new { i.StockID, i.UOMID, i.LastCost, i.StockUOMRate })
                        .Select(g => new VendorStockUOM
                        {
                            AcStockID = g.Key.StockID,
                            AcStockUOMID = g.Key.UOMID,
                            LastCost = g.Key.LastCost,
                            StockUOMRate = g.Key.StockUOMRate
                        });

                    if (UOMlist.Where(u => u.AcStockID == detail.StockID).Any())
                    {
                        detail.UOM = UOMlist.OrderBy(u => u.StockUOMRate).FirstOrDefault();
                        detail.UOMList = UOMlist.Where(u => u.AcStockID == detail.StockID).OrderBy(u => u.StockUOMRate).ToList();
                    }
                }

                // DistinctBy keeps the first row met for each StockID, in department order and
                // then description order, and drops the rest; the dropped rows' UOM data survives
                // in the kept row's UOMList. The result is then sorted by StockID.
                response.poRequestDetailList = response.poRequestDetailList.DistinctBy(p => p.StockID).OrderBy(pd => pd.StockID).ToList();

                return Envelope<GetItemsForPORequestCreationResponse>.Result.Ok(response);
            }
            catch (System.Exception)
            {
                // The exception itself is dropped, so the caller gets only the generic resource
                // message.
                return Envelope<GetItemsForPORequestCreationResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing, false);
            }
        }

        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors is not null && validationErrors.Any();
        }

        /// <summary>
        /// Follows DepartmentParentId upward until it reaches a node with NodeLevel 2 and returns
        /// that node's ID; a level-2 or level-1 department returns itself. Every ID on the path must be in the
        /// list, otherwise FirstOrDefault yields null, the call throws, and Handle reports
        /// BadRequest.
        /// </summary>
        private async Task<string> DepartmentLevel(string department, List<DepartmentInfo> list)
        {
            var departmentToCheck = list.Where(x => x.NodeLevel <= 2 && x.DepartmentId == department).ToList();
            if (departmentToCheck.Any())
            {
                return departmentToCheck.FirstOrDefault().DepartmentId;
            }
            else
            {
                return await DepartmentLevel(list.Where(x => x.DepartmentId == department).FirstOrDefault().DepartmentParentId, list);
            }
        }

        /// <summary>
        /// Same upward walk as DepartmentLevel, but it stops only at NodeLevel 1 and returns that
        /// ancestor's ID; for example, level-3 D3 under level-2 D2 under level-1 D1 gives D1. If a
        /// step reaches an ID missing from the list, FirstOrDefault yields null, the call throws,
        /// and Handle returns BadRequest.
        /// </summary>
        private async Task<string> RootDepartmentLevel(string department, List<DepartmentInfo> list)
        {
            var departmentToCheck = list.Where(x => x.NodeLevel == 1 && x.DepartmentId == department).ToList();
            if (departmentToCheck.Any())
            {
                return departmentToCheck.FirstOrDefault().DepartmentId;
            }
            else
            {
                return await RootDepartmentLevel(list.Where(x => x.DepartmentId == department).FirstOrDefault().DepartmentParentId, list);
            }
        }
    }
}
