/*
 * Finds the tenant's configuration row in AcGalsaroConfigurations, decodes its stored connection
 * string and reads one quotation from that tenant's own database. Both IDs are matched without
 * regard to case, by upper-casing the string form of each column and each request value. On a
 * single connection, the header row comes from the master view and the lines come from the detail
 * view, both filtered by the same quotation ID parameter. The response is filled with an empty
 * header and an empty list before any lookup, so every path returns Ok with non-null members
 * instead of an error.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Queries.GetQuotationForEdit

{
    /// <summary>
    /// Loads one quotation header and its lines from the tenant database chosen by the two IDs.
    /// </summary>
    public class GetQuotationForEditQuery : IRequest<Envelope<GetQuotationForEditResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public required string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public required string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("acCusQuotationMID")]
        public required string AcCusQuotationMID { get; set; }
    }

    public class GetQuotationForEditQueryHandler : IRequestHandler<GetQuotationForEditQuery, Envelope<GetQuotationForEditResponse>>
    {
        /// <summary>
        /// The context is used only to look up the configuration row; all quotation data is read
        /// through Dapper on a separate SqlConnection.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;

        /// <param name="dbContext"></param>
        public GetQuotationForEditQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetQuotationForEditResponse>> Handle(GetQuotationForEditQuery request, CancellationToken cancellationToken)
        {
            // These defaults are what the caller receives when the configuration or the quotation
            // is not found. A miss therefore looks like an empty quotation rather than a null or a
            // failure.
            var response = new GetQuotationForEditResponse();
            response.quotationMaster = new QuotationHeader();
            response.quotationDetails = new List<QuotationDetail>();
            
            //Get sqlconstr
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                                .FirstOrDefaultAsync(cancellationToken);
            // An unknown tenant or configuration pair returns the same Ok result as a quotation
            // with no data, so a caller cannot tell the two apart from the envelope alone.
            if (galsaroConfig is null)
            {
                return Envelope<GetQuotationForEditResponse>.Result.Ok(response);
            }
            // The stored connection string is Base64-decoded on every request. The using block
            // disposes the connection after both queries have run, and Dapper opens the closed
            // connection itself for each call.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // The aliases rename the view columns to the QuotationHeader property names
                // CustomerName and TermDescription, so Dapper can map them.
                string querySOMaster = @"SELECT AcCusQuotationMID, AcCustomerID, AcCustomerName AS CustomerName, AcLocationID, DocumentDate, AcTermID, AcTermDesc AS TermDescription, AcSalesmanID, DeliveryDate, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice, DocumentDiscountAmount, DocumentNetAmount, DocumentFinalAmount, DocumentCentBalance, DocumentLocalCentBalance, AcCurrencyID, CurrencyRate, DocumentLocalFinalAmount, RefDocumentNo, DocumentRemark, IsCancel, DocumentYourReference, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention,IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent,  CreateBy, CreateDate FROM Acvw_AcCusQuotationM  WHERE AcCusQuotationMID = @QuotationID";

                // Dapper's QueryFirstOrDefaultAsync returns null when no row matches the ID.
                var queryResult = await conn.QueryFirstOrDefaultAsync<QuotationHeader>(querySOMaster, new
                {
                    QuotationID = request.AcCusQuotationMID
                });

                // When no header row matches, quotationMaster stays the empty QuotationHeader from
                // the defaults and AddressInfo is left unset.
                if (queryResult is not null)
                {                    
                    response.quotationMaster = queryResult;
                    // The flat ship-to columns are also copied into a nested Address object. The
                    // flat fields keep their values.
                    response.quotationMaster.AddressInfo = new Address
                    {
                        ShipToAddress1 = response.quotationMaster.ShipToAddress1,
                        ShipToAddress2 = response.quotationMaster.ShipToAddress2,
                        ShipToAddress3 = response.quotationMaster.ShipToAddress3,
                        ShipToAddress4 = response.quotationMaster.ShipToAddress4,
                        ShipToPhone1 = response.quotationMaster.ShipToPhone1,
                        ShipToPhone2 = response.quotationMaster.ShipToPhone2,
                        ShipToFax = response.quotationMaster.ShipToFax,
                        ShipToContact1 = response.quotationMaster.ShipToContact1,
                        ShipToContact2 = response.quotationMaster.ShipToContact2,
                        ShipToAttention = response.quotationMaster.ShipToAttention
                    };
                }

                // Define the SQL queries.
                string querySOMasterDetail = @"SELECT AcCusQuotationDID, AcCusQuotationMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID, StockDescription1 AS StockDescription, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice, ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2, AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST, ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST, ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount, ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST, ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST, AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID, StockBarcode, ItemRemark3 FROM Acvw_AcCusQuotationD WHERE AcCusQuotationMID = @QuotationID ORDER BY ItemDisplaySeq";

                // The lines query runs whether or not a header was found, so its result depends
                // only on the ID and not on the outcome of the header query.
                var queryDetailResult = await conn.QueryAsync<QuotationDetail>(querySOMasterDetail, new
                {
                    QuotationID = request.AcCusQuotationMID
                });
                if (queryDetailResult is not null)
                {                    
                    // A quotation with no lines gives an empty list.
                    response.quotationDetails = queryDetailResult.ToList();
                }
            }
            // Both the found and not-found cases reach this line and return Ok. Only an exception
            // from the lookup or from either query ends the request any other way.
            return Envelope<GetQuotationForEditResponse>.Result.Ok(response);
        }

        /// <param name="validationErrors"></param>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }

    /// <summary>
    /// The member names are lowercase as declared, so the JSON names a client sees depend on the
    /// serializer's naming settings.
    /// </summary>
    public class GetQuotationForEditResponse
    {
        /// <summary>
        /// Holds the header read from the master view; when a row was found, its flat ship-to
        /// fields are also copied into the nested AddressInfo object.
        /// </summary>
        public QuotationHeader quotationMaster { get; set; }
        /// <summary>
        /// Holds the lines in ItemDisplaySeq order, as sorted by the detail query.
        /// </summary>
        public List<QuotationDetail> quotationDetails { get; set; }
    }
}
