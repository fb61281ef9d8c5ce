/*
 * Loads one credit note for editing from a per-tenant database. The handler first finds the
 * tenant's configuration row through EF and decodes its Base64 connection string. It then runs two
 * Dapper queries on that connection: one for the header from a view keyed by the credit note ID,
 * and one for its detail lines in display order. A missing configuration returns BadRequest. A
 * missing credit note still returns Ok with an empty header and any matching detail rows.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;
using JalreTro.Application.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNoteForEdit
{
	public class GetCreditNoteForEditQueryHandler : IRequestHandler<GetCreditNoteForEditQuery, Envelope<GetCreditNoteForEditResponse>>
	{
		private readonly IApplicationDbContext _dbContext;
		public GetCreditNoteForEditQueryHandler(IApplicationDbContext dbContext)
		{
			_dbContext = dbContext;
		}

		public async Task<Envelope<GetCreditNoteForEditResponse>> Handle(GetCreditNoteForEditQuery request, CancellationToken cancellationToken)
		{
			// These defaults mean the response never holds a null header or a null list when no
			// rows are found.
			var response = new GetCreditNoteForEditResponse
			{
				CreditNoteMaster = new CreditNoteHeader(),
				CreditNoteDetails = new List<CreditNoteDetail>(),
			};

			// Galsaro Web API DB Connection String from Galsaro Webs API Config Table
			var galsaroConfig = await _dbContext.AcGalsaroConfigurations
				.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
						&& dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
				.FirstOrDefaultAsync(cancellationToken: cancellationToken);
			// Both IDs were matched as upper-cased strings, so request casing does not matter.
			// With no matching row, the handler stops here before any external connection is made.
			if (galsaroConfig == null) return Envelope<GetCreditNoteForEditResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);

			// The stored connection string is Base64-decoded before use. The connection is not
			// opened explicitly; Dapper opens a closed connection for each call, and the using
			// declaration disposes it at method end.
			using var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr));

			// Dapper binds columns by name, so AcCustomerName and AcTermDesc are aliased to the
			// CreditNoteHeader property names. The ID goes in as the @CreditNoteID parameter
			// rather than being concatenated.
			var selectMasterSQL = "SELECT AcCusCreditNoteMID, AcCustomerID, AcCustomerName AS CustomerName, AcLocationID, DocumentDate, AcTermID, AcTermDesc AS TermDescription, AcSalesmanID, DocumentItemGrossTotal, DocumentItemDiscountTotal, DocumentItemTotalPrice, DocumentDiscountAmount, DocumentNetAmount, DocumentFinalAmount, AcCurrencyID, DocumentCentBalance, DocumentLocalCentBalance, CurrencyRate, DocumentLocalFinalAmount, RefDocumentNo, AcEInvoiceDocumentFlowID, DocumentRemark, IsCancel, DocumentYourReference, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, IsEnableGST, IsEnableSLT, IsEnableSVT, IsRoundCent, " +
				" CreateBy, CreateDate" +
				" FROM Acvw_AcCusCreditNoteM " +
				" WHERE AcCusCreditNoteMID = @CreditNoteID";

			var queryResult = await conn.QueryFirstOrDefaultAsync<CreditNoteHeader>(selectMasterSQL,
			new
			{
				CreditNoteID = request.AcCusCreditNoteMID,
			});

			if (queryResult != null)
			{

				response.CreditNoteMaster = queryResult;

				// Copies the flat ShipTo columns into the nested AddressInfo object, so the header
				// exposes the address both ways.
				response.CreditNoteMaster.AddressInfo = new()
				{
					ShipToAddress1 = response.CreditNoteMaster.ShipToAddress1,
					ShipToAddress2 = response.CreditNoteMaster.ShipToAddress2,
					ShipToAddress3 = response.CreditNoteMaster.ShipToAddress3,
					ShipToAddress4 = response.CreditNoteMaster.ShipToAddress4,
					ShipToPhone1 = response.CreditNoteMaster.ShipToPhone1,
					ShipToPhone2 = response.CreditNoteMaster.ShipToPhone2,
					ShipToFax = response.CreditNoteMaster.ShipToFax,
					ShipToContact1 = response.CreditNoteMaster.ShipToContact1,
					ShipToContact2 = response.CreditNoteMaster.ShipToContact2,
					ShipToAttention = response.CreditNoteMaster.ShipToAttention
				};
			}

			// Details are queried even when no header was found. ORDER BY ItemDisplaySeq keeps the
			// lines in their display order, and StockDescription1 is aliased to StockDescription.
			var selectDetailSQL = "SELECT AcCusCreditNoteDID, AcCusCreditNoteMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, StockDescription1 AS StockDescription, AcStockUOMID, StockBarcode, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemDiscountType, ItemDiscountAmount, ItemTotalPrice, ItemCurrencyRate, ItemLocalGrossTotal, ItemLocalDiscountAmount, ItemLocalTotalPrice, ItemRemark1, ItemRemark2, AcTaxID, ItemIsGSTInclusive, ItemIsCapitalGoods, ItemGSTPercent, ItemUnitPriceInput, ItemUnitPriceWithGST, ItemUnitPriceWithoutGST, ItemGrossTotalWithGST, ItemGrossTotalWithoutGST, ItemDiscountAmountWithGST, ItemDiscountAmountWithoutGST, ItemTotalPriceWithGST, ItemTotalPriceWithoutGST, ItemGSTAmount, ItemLocalGSTAmount, ItemLocalGrossTotalWithGST, ItemLocalGrossTotalWithoutGST, ItemLocalDiscountAmountWithGST, ItemLocalDiscountAmountWithoutGST, ItemLocalTotalPriceWithGST, ItemLocalTotalPriceWithoutGST, AccountNoItem, AccountNoGST, AcAccountDepartmentID, AcAccountJobID, AcTariffID, ItemRemark1, ItemRemark2 " +
			" FROM Acvw_AcCusCreditNoteD " +
			" WHERE AcCusCreditNoteMID = @CreditNoteID" +
			" ORDER BY ItemDisplaySeq";

			var queryResult2 = await conn.QueryAsync<CreditNoteDetail>(selectDetailSQL,
			new
			{
				CreditNoteID = request.AcCusCreditNoteMID,
			});

			if (queryResult2 != null)
			{
				// ToList materialises the rows; with no matches the list is simply empty.
				response.CreditNoteDetails = queryResult2.ToList();
			}

			// This returns Ok even when the header query found nothing, leaving the default empty
			// header in place.
			return Envelope<GetCreditNoteForEditResponse>.Result.Ok(response);
		}

		/// <summary>
		/// Returns true only when the dictionary is non-null and holds at least one entry.
		/// </summary>
		private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
		{
			return validationErrors != null && validationErrors.Any();
		}
	}
}
