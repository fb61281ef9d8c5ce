/*
 * Lists one customer's shipping addresses from the tenant's own database, ordered by
 * ItemDisplaySeq. The handler finds the tenant's Galsaro configuration through EF Core, decodes
 * the stored connection string, and runs a parameterized Dapper query mapped onto Address. Any
 * exception raised in the handler becomes a BadRequest whose text is the exception message.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetShippingAddresses
{
  
    public class GetShippingAddressesQueryHandler : IRequestHandler<GetShippingAddressesQuery, Envelope<GetShippingAddressesResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetShippingAddressesQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetShippingAddressesResponse>> Handle(GetShippingAddressesQuery request, CancellationToken cancellationToken)
        {
            try
            {
              
                GetShippingAddressesResponse response = new GetShippingAddressesResponse();
                response.shippingAddresses = new List<Address>();

                // Letter case is ignored because both the stored and the requested ID strings are
                // upper-cased.
                AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

              

                // The selected columns map onto Address by name. ORDER BY ItemDisplaySeq returns
                // the addresses in the display order stored for the customer.
                string shippingAddressSQL = "SELECT AcCusShipToAddressID, AcCustomerID, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, ItemDisplaySeq, Stamp FROM AcCusShipToAddress WHERE AcCustomerID = @CustomerID ORDER BY ItemDisplaySeq ";


                using (SqlConnection conn = new SqlConnection(galsaroConStr))
                {
                    var queryResult = await conn.QueryAsync<Address>(shippingAddressSQL, new { CustomerID = request.CustomerID});
                    // A customer with no addresses gets an empty list, not null.
                    if (queryResult != null) response.shippingAddresses = queryResult.ToList();
                }

                return Envelope<GetShippingAddressesResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Connection, query and mapping failures all end here instead of reaching the
                // caller.
                return Envelope<GetShippingAddressesResponse>.Result.BadRequest(ex.Message, false);
            }
        }

        /// <summary>
        /// Returns true only for a non-null dictionary with at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }
}
