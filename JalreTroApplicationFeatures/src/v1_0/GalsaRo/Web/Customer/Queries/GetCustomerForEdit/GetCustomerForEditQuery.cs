/*
 * Loads one customer for editing from a tenant's SQL Server database, including e-invoice
 * registration fields and ship-to addresses. The handler finds the tenant's configuration through
 * the application DbContext and connects with that row's connection string, passed through
 * DecodeFromBase64. It reads the customer from the Acvw_AcCustomer view, then reads the ship-to
 * rows and attaches them to that customer object. Failures are caught and returned as BadRequest
 * carrying the exception's own message.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerForEdit
{
    /// <summary>
    /// Request model whose JsonPropertyName attributes fix the camel-case keys the caller must
    /// send.
    /// </summary>
    public class GetCustomerForEditQuery : IRequest<Envelope<GetCustomerForEditResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("customerID")]
        public string CustomerID { get; set; }
    }

    public class GetCustomerForEditQueryHandler : IRequestHandler<GetCustomerForEditQuery, Envelope<GetCustomerForEditResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerForEditQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        /// <summary>
        /// The customer query and the address query run one after the other on the same connection,
        /// which the using declaration disposes on every exit path.
        /// </summary>
        public async Task<Envelope<GetCustomerForEditResponse>> Handle(GetCustomerForEditQuery request, CancellationToken cancellationToken)
        {
            try
            {
                GetCustomerForEditResponse response = new();
                response.customerInfo = new CustomerInfo();

                // IDs are matched as upper-cased text, so GUID letter case does not matter. A
                // missing row leaves galsaroConfig null; building the connection then throws a
                // NullReferenceException, which the catch reports with its message.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // The SQL text is built before the connection exists. It reads the Acvw_AcCustomer
                // view, so the term and currency descriptions are columns of the view rather than
                // joins here. The CASE columns map a 'Y' flag to 1 and any other value, NULL
                // included, to 0.
                var customerQuery = @"SELECT 
                                    AcCustomerID AS CustomerID, 
                                    AcCustomerName AS CustomerName, 
                                    BillingContact1 AS PhoneNumber, 
                                    BillingEmail AS Email, 
                                    EInvoiceRegTIN AS TIN,
                                    BillingAddress1 AS Address1, 
                                    BillingAddress2 AS Address2, 
                                    BillingAddress3 AS Address3, 
                                    BillingAddress4 AS Address4,
                                    AcSalesmanID AS AcSalesmanID, 
                                    AcCurrencyID AS CurrencyID, 
                                    AcCurrencyDesc AS CurrencyDescription,
                                    AcTermID AS TermID, 
                                    AcTermDesc AS TermDescription, 
                                    PriceCode AS PriceCode,
                                    EinvoiceRegType AS EinvoiceRegType,
                                    EInvoiceRegNumber AS EInvoiceRegNumber,
                                    EInvoiceRegTIN As EInvoiceRegTIN,
                                    EInvoiceRegNumber,
                                    EInvoiceRegSSTNumber,
                                    EInvoiceRegEmail,
                                    EInvoiceRegContactNumber,
                                    EInvoiceRegTourismTaxRegNumber,
                                    EInvoiceRegBusinessActivityDescription,
                                    AcEInvoiceSupplierMSICID,
                                    EInvoiceAddressLine0,
                                    EInvoiceAddressLine1,
                                    EInvoiceAddressLine2,
                                    EInvoiceAddressPostalZone,
                                    EInvoiceAddressCityName,
                                    AcEInvoiceAddressStateID,
                                    AcEInvoiceAddressCountryID,
                                    EInvoiceIsTINValidateSuccess,
                                    EInvoiceTINValidateDateTime,
                                    EInvoiceTINValidateBy,
                                    EInvoiceTINValidateRequestBody,
                                    EInvoiceTINValidateResponseBody,
                                    EInvoiceTINValidateResponseStatus,
                                    EInvoiceTINValidateProcessLog,
                                    AcAreaID AS AreaID, 
                                    AcCusGroupID AS CusGroupID,
                                    AcCusUDGroupID AS CusUDGroupID,
                                    AcMemberEthnicID AS MemberEthnicID,
                                    AcMemberIncomeID AS MemberIncomeID,
                                    AcMemberOccupationID AS MemberOccupationID,
                                    LocalCreditLimit AS CreditLimit, 
                                    LocalBalanceAmount AS Balance,
                                    CASE WHEN IsAllowExceedCreditLimit = 'Y' THEN 1 ELSE 0 END AS AllowExceedCreditLimit,
                                    CASE WHEN IsAllowExceedCreditTerm = 'Y' THEN 1 ELSE 0 END AS AllowExceedCreditTerm                        
                                FROM Acvw_AcCustomer C
                                WHERE AcCustomerID = @CustomerID ";

                using var conn = new SqlConnection(galsaroConfig.GalsaroConStr.DecodeFromBase64());

                // QueryFirstAsync throws if the customer does not exist, so an unknown CustomerID
                // returns BadRequest with that exception's message.
                var queryResult = await conn.QueryFirstAsync<CustomerInfo>(customerQuery,
                new
                {
                    CustomerID = request.CustomerID,
                });

                // Ship-to rows come back in ItemDisplaySeq order. A customer with none yields an
                // empty sequence, which becomes an empty ShippingAddresses list.
                var queryResult2 = await conn.QueryAsync<Address>(@"SELECT 
                                    AcCusShipToAddressID, 
                                    AcCustomerID, 
                                    ShipToAddress1, 
                                    ShipToAddress2, 
                                    ShipToAddress3, 
                                    ShipToAddress4, 
                                    ShipToPhone1, 
                                    ShipToPhone2, 
                                    ShipToFax, 
                                    ShipToContact1, 
                                    ShipToContact2, 
                                    ShipToAttention, 
                                    ItemDisplaySeq, 
                                    Stamp 
                                    FROM AcCusShipToAddress 
                                    WHERE AcCustomerID = @CustomerID 
                                    ORDER BY ItemDisplaySeq ",
                new
                {
                    CustomerID = request.CustomerID,
                });

                if (queryResult != null)
                {
                    response.customerInfo = queryResult;
                    // The address list is placed on the customer object, so it reaches the caller
                    // inside customerInfo rather than as a separate response property.
                    response.customerInfo.ShippingAddresses = queryResult2.ToList();
                }

                return Envelope<GetCustomerForEditResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Unlike a fixed text, the exception message itself goes back to the caller, so
                // SQL and mapping errors appear as raised.
                return Envelope<GetCustomerForEditResponse>.Result.BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the dictionary is non-null and holds at least one entry; null or
        /// empty gives false.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            if (validationErrors != null && validationErrors.Any())
                return true;

            return false;
        }
    }

    /// <summary>
    /// Response body with a single property: the customer, carrying its ShippingAddresses.
    /// </summary>
    public class GetCustomerForEditResponse
    {
        public CustomerInfo? customerInfo { get; set; }
    }
}
