/*
 * Loads one sales order and its lines for editing from a tenant's own database. Handle first finds
 * the tenant's configuration row through the application context. It then opens a SqlConnection
 * with that row's decoded connection string and runs two Dapper queries on it: the header from
 * Acvw_AcCusSalesOrderM and the lines from Acvw_AcCusSalesOrderD, both keyed by
 * AcCusSalesOrderMID. An unknown order still yields Ok, with an empty header and an empty line
 * list.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;
using JalreTro.Application.Common.Models;
using System.Text.Json;
using Dapper;
using Microsoft.Data.SqlClient;
using CustomerSalesOrder = JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;


namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrderForEdit;

public class GetSalesOrderForEditQueryHandler : IRequestHandler<GetSalesOrderForEditQuery, Envelope<GetSalesOrderForEditResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetSalesOrderForEditQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetSalesOrderForEditResponse>> Handle(GetSalesOrderForEditQuery request, CancellationToken cancellationToken)
    {
        // The response starts with an empty header and an empty line list, so callers get non-null
        // members even when the order ID matches nothing.
        GetSalesOrderForEditResponse response = new GetSalesOrderForEditResponse();
        response.SalesOrderMaster = new CustomerSalesOrder.SalesOrderHeader();
        response.SalesOrderDetails = new List<CustomerSalesOrder.SalesOrderDetail>();

        // IDs are compared as upper-cased strings, so "ab12" matches "AB12". A row must match both
        // the tenant and the configuration ID, and the first such row is taken.
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
        // Without a configuration there is no connection string, so the handler stops with
        // BadRequest before any order database is touched.
        if (galsaroConfig == null) return Envelope<GetSalesOrderForEditResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);


        // The using block disposes the connection after both queries; Dapper opens and closes a
        // connection that is not already open around each call.
        using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
        {
            // Columns are aliased to SalesOrderHeader property names, such as AcCustomerName as
            // CustomerName and AcTermDesc as TermDescription, so that Dapper maps them by name.
            string query1 = "SELECT AcCusSalesOrderMID, AcCustomerID, AcCustomerName AS CustomerName, AcLocationID, DocumentDate, AcTermID, AcTermDesc AS TermDescription, AcSalesmanID, DeliveryDate, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice, DocumentDiscountAmount, DocumentNetAmount, DocumentFinalAmount, DocumentCentBalance, DocumentLocalCentBalance, AcCurrencyID, CurrencyRate, DocumentLocalFinalAmount, RefDocumentNo, DocumentRemark, IsCancel, DocumentYourReference, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent,  CreateBy, CreateDate FROM Acvw_AcCusSalesOrderM  WHERE AcCusSalesOrderMID = @SalesOrderID";

            var queryResult1 = await conn.QueryFirstOrDefaultAsync<CustomerSalesOrder.SalesOrderHeader>(query1, new { SalesOrderID = request.AcCusSalesOrderMID });

            // QueryFirstOrDefaultAsync gives null when no row matches; the empty header set at the
            // start is then kept.
            if (queryResult1 != null)
            {
                response.SalesOrderMaster = queryResult1;
                // The ten flat ship-to columns are also copied into a nested Address object, and
                // the flat fields stay set on the header.
                response.SalesOrderMaster.AddressInfo = new JalreTro.Application.Common.Helpers.Address()
                {
                    ShipToAddress1 = response.SalesOrderMaster.ShipToAddress1,
                    ShipToAddress2 = response.SalesOrderMaster.ShipToAddress2,
                    ShipToAddress3 = response.SalesOrderMaster.ShipToAddress3,
                    ShipToAddress4 = response.SalesOrderMaster.ShipToAddress4,
                    ShipToPhone1 = response.SalesOrderMaster.ShipToPhone1,
                    ShipToPhone2 = response.SalesOrderMaster.ShipToPhone2,
                    ShipToFax = response.SalesOrderMaster.ShipToFax,
                    ShipToContact1 = response.SalesOrderMaster.ShipToContact1,
                    ShipToContact2 = response.SalesOrderMaster.ShipToContact2,
                    ShipToAttention = response.SalesOrderMaster.ShipToAttention
                };
            }

            // Lines come back sorted by ItemDisplaySeq, so rows with sequences 3, 1, 2 are
            // returned as 1, 2, 3.
            string query2 = "SELECT AcCusSalesOrderDID, AcCusSalesOrderMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, StockDescription1 AS StockDescription, AcStockUOMID, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice, ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2, AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST, ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST, ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount, ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST, ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST, AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID, StockBarcode, ItemRemark1, ItemRemark2, MatchIsActive, MatchType, MatchDocumentNo, MatchItemNo FROM Acvw_AcCusSalesOrderD WHERE AcCusSalesOrderMID = @SalesOrderID ORDER BY ItemDisplaySeq";

            var queryResult2 = await conn.QueryAsync<CustomerSalesOrder.SalesOrderDetail>(query2, new { SalesOrderID = request.AcCusSalesOrderMID });

            if (queryResult2 != null)
            {
                response.SalesOrderDetails = queryResult2.ToList();

            }
        }
        return Envelope<GetSalesOrderForEditResponse>.Result.Ok(response);
    }

    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }


}
