/*
 * Loads one customer invoice, header and lines, so it can be edited. The handler first resolves
 * the tenant's configuration record through the application DbContext. It then opens a separate
 * SQL Server connection from that record's stored connection string and runs two Dapper queries
 * against invoice views keyed by the requested invoice ID. The header's ship-to columns are also
 * copied into a nested address object. The result comes back as an Ok envelope even when no
 * invoice matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoiceForEdit
{
    public class GetInvoiceForEditQuery : IRequest<Envelope<GetInvoiceForEditResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("acCusInvoiceMID")]
        public string AcCusInvoiceMID { get; set; }  
    }

    public class GetInvoiceForEditQueryHandler : IRequestHandler<GetInvoiceForEditQuery, Envelope<GetInvoiceForEditResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetInvoiceForEditQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetInvoiceForEditResponse>> Handle(GetInvoiceForEditQuery request, CancellationToken cancellationToken)
        {
            // The header and detail list are created up front, so a caller never receives nulls
            // when the invoice is missing; it gets an empty header and an empty list instead.
            var response = new GetInvoiceForEditResponse();
            response.InvoiceMaster = new InvoiceHeader();
            response.InvoiceDetails = new List<InvoiceDetail>();

            // Both sides are upper-cased string forms, so the tenant and configuration IDs match
            // regardless of letter case in the request. A null ERPTenantID or
            // GalsaroConfigurationsID fails on the ToUpper call.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // An unknown tenant/configuration pair stops here with BadRequest, before any
            // connection to the tenant database is attempted.
            if (galsaroConfig == null)
            {
                return Envelope<GetInvoiceForEditResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // The configuration stores the connection string Base64-encoded, so it is decoded for
            // each request. The using block disposes the connection after both queries; Dapper
            // opens a closed connection itself.
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // The aliases rename view columns to the InvoiceHeader property names Dapper binds
                // by, such as AcCustomerName to CustomerName and AcTermDesc to TermDescription.
                var sql = @"SELECT AcCusInvoiceMID, AcCustomerID, AcCustomerName AS CustomerName, AcLocationID, DocumentDate, AcTermID, AcTermDesc AS TermDescription, AcSalesmanID, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice, DocumentDiscountAmount, DocumentNetAmount, DocumentFinalAmount, AcCurrencyID, DocumentCentBalance, DocumentLocalCentBalance, CurrencyRate, DocumentLocalFinalAmount, RefDocumentNo, AcEInvoiceDocumentFlowID, DocumentRemark, IsCancel, DocumentYourReference, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent,  CreateBy, CreateDate FROM Acvw_AcCusInvoiceM " +
                " WHERE AcCusInvoiceMID = @InvoiceID";

                var queryResult1 = await conn.QueryFirstOrDefaultAsync<InvoiceHeader>(sql, new { InvoiceID = request.AcCusInvoiceMID});
                // With no matching row, the pre-built empty header is kept and the detail query
                // still runs.
                if(queryResult1 != null)
                {
                    response.InvoiceMaster = queryResult1; 
                    // The ship-to values stay on the header and are also grouped into AddressInfo,
                    // so the flat fields and the nested object carry the same data.
                    response.InvoiceMaster.AddressInfo = new Address
                    {
                        ShipToAddress1 = response.InvoiceMaster.ShipToAddress1,
                        ShipToAddress2 = response.InvoiceMaster.ShipToAddress2,
                        ShipToAddress3 = response.InvoiceMaster.ShipToAddress3,
                        ShipToAddress4 = response.InvoiceMaster.ShipToAddress4,
                        ShipToPhone1 = response.InvoiceMaster.ShipToPhone1,
                        ShipToPhone2 = response.InvoiceMaster.ShipToPhone2,
                        ShipToFax = response.InvoiceMaster.ShipToFax,
                        ShipToContact1 = response.InvoiceMaster.ShipToContact1,
                        ShipToContact2 = response.InvoiceMaster.ShipToContact2,
                        ShipToAttention = response.InvoiceMaster.ShipToAttention
                    };
                }

                // Lines are ordered by ItemDisplaySeq so the edit screen shows them in their
                // stored display order rather than by key.
                sql = @"SELECT AcCusInvoiceDID, AcCusInvoiceMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, StockDescription1 AS StockDescription, AcStockUOMID, StockBarcode, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice, ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2, AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST, ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST, ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount, ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST, ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST, AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID, ItemRemark1, ItemRemark2 FROM Acvw_AcCusInvoiceD " +
                "WHERE AcCusInvoiceMID = @InvoiceID ORDER BY ItemDisplaySeq";

                // Dapper returns an empty sequence when there are no lines, so a header with no
                // details yields an empty list.
                var queryResult2 = await conn.QueryAsync<InvoiceDetail>(sql, new { InvoiceID = request.AcCusInvoiceMID});
                if(queryResult2 != null)
                {
                    response.InvoiceDetails = queryResult2.ToList();
                }
            }
            return Envelope<GetInvoiceForEditResponse>.Result.Ok(response);
        }
    }

    public class GetInvoiceForEditResponse
    {
        public InvoiceHeader InvoiceMaster { get; set; }
        public List<InvoiceDetail> InvoiceDetails { get; set; }
    }
}
