/*
 * Builds a MyInvoisClient from the request's base URL, endpoints and bearer token, searches for
 * the TIN by registration type and number, and returns the status code together with the TIN when
 * the API sends data. Exceptions become BadRequest with their message.
 */
using MediatR;
using SmartEInvoiceRestClient.SmartEInvoiceRestClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerTIN;
public class SearchTaxpayerTINQueryHandler : IRequestHandler<SearchTaxpayerTINQuery, Envelope<SearchTaxpayerTINResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    // Constructor to enable Dependency Injection for ApplicationDbContext
    public SearchTaxpayerTINQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    // -----------
    // handler
    // -----------
    public async Task<Envelope<SearchTaxpayerTINResponse>> Handle(SearchTaxpayerTINQuery request, CancellationToken cancellationToken)
    {

        try
        {
            SearchTaxpayerTINResponse response = new SearchTaxpayerTINResponse();

            // Rebuilt on each call and stored back on the request.
            request.Client.myAPIClient = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints, request.Client.BearerAccessToken);

            var validationResponse = await request.Client.myAPIClient.SearchTaxpayerTin(request.RegistrationType, request.RegistrationNumber);

            // Unlike the QR search, the status is copied whatever its value, and tin is set
            // whenever Data is non-null, with no check for 200.
            response.statusCode = validationResponse.StatusCode;
            if (validationResponse.Data != null) {
                response.tin = validationResponse.Data.tin;
            }

            return Envelope<SearchTaxpayerTINResponse>.Result.Ok(response);
        }

        catch (Exception ex)
        {
            return Envelope<SearchTaxpayerTINResponse>.Result.BadRequest(ex.Message, false);
        }
    }
}
