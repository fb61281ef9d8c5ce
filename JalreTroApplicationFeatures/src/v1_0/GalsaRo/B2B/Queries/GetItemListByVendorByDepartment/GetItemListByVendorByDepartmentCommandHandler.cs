/*
 * Returns a vendor's stock items for a set of departments from a tenant's own SQL Server database.
 * Handle looks up the tenant's configuration row through the EF context and flattens the requested
 * department tree with MapToDepartment. It then opens one connection per department and runs a
 * Dapper query filtered by supplier and department. Rows from all departments are appended in
 * department order, each row gets a single UOM entry, and the list is deduplicated at the end. Any
 * exception becomes a BadRequest envelope that carries the exception message.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetItemListByVendorByDepartment
{
    public class GetItemListByVendorByDepartmentCommandHandler : IRequestHandler<GetItemListByVendorByDepartmentCommand, Envelope<GetItemListByVendorByDepartmentResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public GetItemListByVendorByDepartmentCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }
        public async Task<Envelope<GetItemListByVendorByDepartmentResponse>> Handle(GetItemListByVendorByDepartmentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                GetItemListByVendorByDepartmentResponse response = new GetItemListByVendorByDepartmentResponse();

                var departmentsToFilter = new List<string>();
                response.stockList = new List<VendorStock>();

                // Both IDs are compared in upper case, so matching ignores letter case. When
                // nothing matches, galsaroConfig is null and the first connection attempt throws
                // into the catch. If the department list flattens to nothing, no connection is
                // opened and an empty Ok result is returned.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                    dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                                    .FirstOrDefaultAsync(cancellationToken);

                // Sets a process-wide System.Transactions flag that lets ambient transactions be
                // promoted to distributed ones; the platform check is there because that setting
                // is supported only on Windows.
                if (OperatingSystem.IsWindows())
                System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

                // A null departmentList throws inside MapToDepartment and is reported as
                // BadRequest.
                departmentsToFilter = await MapToDepartment(request.departmentList);

                foreach (var department in departmentsToFilter)
                {
                    // A new connection is opened and disposed for each department, built from the
                    // decoded connection string on the configuration row.
                    using (var conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig!.GalsaroConStr)))
                    {
                        // LastCost is the unit price on this supplier's most recent goods-receive
                        // note for the same stock and UOM. It is found by ranking receipts by
                        // DocumentDate descending and keeping rank 1, and it falls back to
                        // SupplierPrice when there is no such receipt. For example, receipts for
                        // stock S1 in BOX at 5.00 and later at 5.50 give 5.50. The WHERE on
                        // SSA.AcSupplierID keeps only stock linked to this supplier.
                        var result = await conn.QueryAsync<VendorStock>($@"SELECT SC.AcStockCompanyID As 'Id', SC.AcStockID, SC.StockDescription1 As Description, SC.AcStockUOMID As UOMID, SC.StockUOMRate As StockUOMRate, CASE WHEN A.Result IS NOT NULL THEN A.Result ELSE SSA.SupplierPrice END As LastCost, SC.StockPrice1 As Price, SC.StockUOMRate As StockUOMRate, SC.StockIsGSTInclusive AS ItemIsGSTInclusive
                            FROM AcStockCompany SC 
                            LEFT JOIN AcStockSupplierAs SSA ON SC.AcStockID = SSA.AcStockID AND SC.AcStockUOMID = SSA.AcStockUOMID  
                            LEFT JOIN (
                            SELECT StockID, UOM, Result, [date]
                                FROM (SELECT SGRND.AcStockID As StockID, SGRND.AcStockUOMID As UOM, SGRND.ItemUnitPrice as 'Result', SGRNM.DocumentDate as 'date' ,
                                      RowRank = ROW_NUMBER() OVER (PARTITION BY SGRND.AcStockID, SGRND.AcStockUOMID ORDER BY SGRNM.DocumentDate DESC)
                                      FROM AcSupGoodsReceiveNoteD SGRND  
                                      LEFT JOIN AcSupGoodsReceiveNoteM SGRNM  ON SGRND.AcSupGoodsReceiveNoteMID = SGRNM.AcSupGoodsReceiveNoteMID 
                                      WHERE SGRNM.AcSupplierID = @SupplierID) AS subquery
                                WHERE subquery.RowRank = 1
                            ) A ON A.StockID = SSA.AcStockID AND A.UOM = SSA.AcStockUOMID
                            WHERE SSA.AcSupplierID = @SupplierID
                            AND SC.AcStockDepartmentID = @DepartmentID
                            ORDER BY SC.StockDescription1 ",
                                param: new { SupplierID = request.VendorCode, DepartmentID = department });

                        if (result != null)
                        {
                            var stockList = result.ToList();
                            foreach (var x in stockList)
                            {
                                // Each row gets one UOM entry built from its own stock, UOM, cost
                                // and rate, so a stock held in two UOMs appears as two rows, each
                                // with its own entry.
                                x.UOM = new VendorStockUOM
                                {
                                    AcStockID = x.AcStockID,
                                    AcStockUOMID = x.UOMID,
                                    LastCost = x.LastCost,
                                    StockUOMRate = x.StockUOMRate,
                                };
                            }
                            response.stockList.AddRange(result);
                        }
                    }
                }

                // Distinct uses VendorStock's own equality, so whether the same stock found under
                // two departments collapses to one row depends on how that type compares.
                response.stockList = response.stockList.Distinct().ToList();


                return Envelope<GetItemListByVendorByDepartmentResponse>.Result.Ok(response);
            }
            catch (System.Exception ex)
            {
                // The exception message is appended to the resource text, so the caller sees the
                // underlying error.
                return Envelope<GetItemListByVendorByDepartmentResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing + " : " + ex.Message, false);
            }
        }

        /// <summary>
        /// Flattens the tree. Nodes below level 1 are skipped, and so is their whole subtree.
        /// A node with children adds its descendants first, then itself. A node with null children
        /// adds only itself. A node with an empty child list adds nothing. For example, level-2 A
        /// with child level-3 B gives [B, A].
        /// </summary>
        private async Task<List<string>> MapToDepartment(List<DepartmentInfo> departments)
        {
            var DepartmentList = new List<string>();

            foreach (var department in departments)
            {
                if (department.NodeLevel >= 1)
                {
                    if (department.ChildDepartments != null && department.ChildDepartments.Count > 0)
                    {
                        DepartmentList.AddRange(await MapToDepartment(department.ChildDepartments));
                        DepartmentList.Add(department.DepartmentId);
                    }
                    else if (department.ChildDepartments == null)
                    {
                        DepartmentList.Add(department.DepartmentId);
                    }
                }
            }

            return DepartmentList;
        }

        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors is not null && validationErrors.Any();
        }
    }
}
