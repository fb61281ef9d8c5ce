/*
 * Runs a pair of stored procedures for a customer's quotations, invoices or sales orders in a
 * tenant's SQL Server database, filtered by the ImportFilter in the request. One procedure's rows
 * map to FullImportDocument and the other's to PartialImportDocument. The handler finds the
 * tenant's configuration through the application DbContext, then picks both EXEC texts from
 * ImportFilter.ObjectType via GetMasterQuery and GetDetailQuery. It runs the master call and then
 * the detail call on one connection, filling fullDocuments and documentItems. Any exception
 * returns BadRequest with its message.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers;
using Dapper;
using Microsoft.Extensions.Options;
using MediatR;
using Microsoft.Data.SqlClient;
using System.Data;

using Microsoft.Extensions.Primitives;
using FluentValidation;
using JalreTro.Application.Common.Enums;


using JalreTro.Application.Common.Helpers.GalsaRo;
using System.Data;
using System.Text.Json;
using JalreTro.Application.Common.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerMatchingDocumentItems
{
    /// <summary>
    /// Request model; ImportFilter carries the customer, company, currency, location, date and flag
    /// values that become stored procedure arguments.
    /// </summary>
    public class GetCustomerMatchingDocumentItemsQuery : IRequest<Envelope<GetCustomerMatchingDocumentItemsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("importDocumentFilter")]
        public JalreTro.Application.Common.Helpers.GalsaRo.Web.ImportDocumentFilter ImportFilter { get; set; }
    }

    public class GetCustomerMatchingDocumentItemsQueryHandler : IRequestHandler<GetCustomerMatchingDocumentItemsQuery, Envelope<GetCustomerMatchingDocumentItemsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerMatchingDocumentItemsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public async Task<Envelope<GetCustomerMatchingDocumentItemsResponse>> Handle(GetCustomerMatchingDocumentItemsQuery request, CancellationToken cancellationToken)
        {
            try
            {
                GetCustomerMatchingDocumentItemsResponse response = new();
                response.fullDocuments = new List<FullImportDocument>();
                response.documentItems = new List<PartialImportDocument>();

                // IDs are compared as upper-cased text, so the request may send the GUIDs in any
                // letter case. If no row matches, galsaroConfig is null, the connection line
                // throws, and the catch reports BadRequest.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // Both EXEC strings are chosen from the same ObjectType before the connection is
                // built. A null ImportFilter throws here and ends in the catch.
                var masterSQL = await GetMasterQuery(request.ImportFilter.ObjectType);
                var detailSQL = await GetDetailQuery(request.ImportFilter.ObjectType);

                using var conn = new SqlConnection(galsaroConfig.GalsaroConStr.DecodeFromBase64());

                // Dapper binds these members by name to the @ placeholders in the EXEC text, and
                // the procedure receives them positionally in the order written there. A null or
                // empty AccessibleLocations sends an empty string with flag "N"; any other value
                // is passed as-is with flag "Y", so the procedure gets a separate marker for
                // whether a location filter applies.
                var queryResult = await conn.QueryAsync<FullImportDocument>(masterSQL, new
                {
                    AcCustomerID = request.ImportFilter.CustomerID,
                    AccessibleLocationFilter = request.ImportFilter.AccessibleLocations ?? string.Empty,
                    AccessibleLocationIsFiltered = (request.ImportFilter.AccessibleLocations.IsNullOrEmpty()) ? "N" : "Y",
                    AcCompanyID = request.ImportFilter.CompanyID,
                    AcCurrencyID = request.ImportFilter.CurrencyID,
                    IsFilterCurrency = request.ImportFilter.IsFilterCurrency,
                    IsFilterCustomer = request.ImportFilter.IsFilterCustomer,
                    IsFilterDate = request.ImportFilter.IsFilterDate,
                    DateFrom = request.ImportFilter.DateFrom,
                    DateTo = request.ImportFilter.DateTo
                });
                if (queryResult != null)
                {
                    response.fullDocuments = queryResult.ToList();
                }

                // The detail call reuses the master's values and adds purchase group, user and
                // supplier members. Only the sales-order detail EXEC names the purchase group and
                // user placeholders.
                var queryResult2 = await conn.QueryAsync<PartialImportDocument>(detailSQL, new
                {
                    AcCustomerID = request.ImportFilter.CustomerID,
                    AccessibleLocationFilter = request.ImportFilter.AccessibleLocations ?? string.Empty,
                    AccessibleLocationIsFiltered = (request.ImportFilter.AccessibleLocations.IsNullOrEmpty()) ? "N" : "Y",
                    AcCompanyID = request.ImportFilter.CompanyID,
                    AcCurrencyID = request.ImportFilter.CurrencyID,
                    IsFilteredPurchaseGroup = request.ImportFilter.IsFilteredPurchaseGroup,
                    AcPurchaseGroupMID = request.ImportFilter.PurchaseGroupMID,
                    IsFilterCurrency = request.ImportFilter.IsFilterCurrency,
                    IsFilterCustomer = request.ImportFilter.IsFilterCustomer,
                    IsFilterDate = request.ImportFilter.IsFilterDate,
                    DateFrom = request.ImportFilter.DateFrom,
                    DateTo = request.ImportFilter.DateTo,
                    AcUserID = request.ImportFilter.UserID,
                    IsFilterSupplier = request.ImportFilter.IsFilterSupplier,
                    AcSupplierID = request.ImportFilter.SupplierID,
                });
                if (queryResult2 != null)
                {
                    response.documentItems = queryResult2.ToList();
                }

                return Envelope<GetCustomerMatchingDocumentItemsResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // The message from a missing configuration, a null filter or a database error goes
                // back inside the BadRequest.
                return Envelope<GetCustomerMatchingDocumentItemsResponse>.Result.BadRequest(ex.Message);
            }

        }

        private async Task<string> GetMasterQuery(string ObjectToQuery)
        {
            if (ObjectToQuery == "AcCusQuotation")
            {
                return $"EXEC dbo.pfPop{ObjectToQuery}M @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID ";
            }
            else if (ObjectToQuery == "AcCusInvoice")
            {
                return $"EXEC dbo.pfPop{ObjectToQuery}M @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID ";
            }
            else if (ObjectToQuery == "AcCusSalesOrder")
            {
                // Only the sales-order master takes a sixth argument, @IsFilterCurrency, so its
                // argument list differs from the other two.
                return $"EXEC dbo.pfPop{ObjectToQuery}M @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID, @IsFilterCurrency ";
            }

            return null;
        }

        /// <summary>
        /// Same selection as GetMasterQuery, but for the D procedures; unmatched types give null.
        /// </summary>
        private async Task<string> GetDetailQuery(string ObjectToQuery)
        {
            if (ObjectToQuery == "AcCusQuotation")
            {
                return $"EXEC dbo.pfPop{ObjectToQuery}D @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID ";
            }
            else if (ObjectToQuery == "AcCusInvoice")
            {
                return $"EXEC dbo.pfPop{ObjectToQuery}D @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID  ";
            }
            else if (ObjectToQuery == "AcCusSalesOrder")
            {
                // The sales-order detail procedure takes nine positional arguments, beginning with
                // the purchase group and user values. Because EXEC passes them by position, this
                // order must match the procedure's parameter order.
                return $"EXEC dbo.pfPop{ObjectToQuery}D @AcCustomerID, @AcPurchaseGroupMID, @IsFilteredPurchaseGroup, @AcUserID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID, @IsFilterCurrency ";
            }


            return null;
        }

        /// <summary>
        /// Returns the same quotation master EXEC text as GetMasterQuery for AcCusQuotation, and
        /// null for every other type.
        /// </summary>
        private async Task<string> GetExtraQuery(string ObjectToQuery)
        {
            if (ObjectToQuery == "AcCusQuotation")
            {
                return $"EXEC dbo.pfPop{ObjectToQuery}M @AcCustomerID, @AccessibleLocationFilter, @AccessibleLocationIsFiltered, @AcCompanyID, @AcCurrencyID ";
            }

            return null;
        }
    }

    /// <summary>
    /// Response body: fullDocuments holds the master procedure's rows and documentItems the detail
    /// procedure's rows, each an empty list when its procedure returns none.
    /// </summary>
    public class GetCustomerMatchingDocumentItemsResponse
    {
        public List<FullImportDocument> fullDocuments { get; set; }
        public List<PartialImportDocument> documentItems { get; set; }
    }
}
