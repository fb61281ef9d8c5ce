/*
 * Validates a taxpayer TIN by building a MyInvoisClient from the request's client settings and
 * passing the TIN, registration type and number to the API. The status code, raw response body and
 * sent request body come back unchanged inside Ok whatever the status, so callers judge success
 * from statusCode. Only exceptions produce BadRequest.
 */
using MediatR;
using SmartEInvoiceRestClient.SmartEInvoiceRestClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.ValidateTaxpayerTin;
public class ValidateTaxpayerTinQueryHandler : IRequestHandler<ValidateTaxpayerTinQuery, Envelope<ValidateTaxpayerTinResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    // Constructor to enable Dependency Injection for ApplicationDbContext
    public ValidateTaxpayerTinQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    // -----------
    // handler
    // -----------
    public async Task<Envelope<ValidateTaxpayerTinResponse>> Handle(ValidateTaxpayerTinQuery request, CancellationToken cancellationToken)
    {

        try
        {
            ValidateTaxpayerTinResponse response = new ValidateTaxpayerTinResponse();

            request.Client.myAPIClient = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints, request.Client.BearerAccessToken);

            var validationResponse = await request.Client.myAPIClient.ValidateTaxpayerTin(request.EIvoiceTIN, request.RegistrationType, request.RegistrationNumber);

            response.statusCode = validationResponse.StatusCode;
            // Both bodies are passed on as raw text, which lets callers see what was sent as well
            // as what came back.
            response.body = validationResponse.Body;
            response.requestBody = validationResponse.RequestBody;
          
            return Envelope<ValidateTaxpayerTinResponse>.Result.Ok(response);
        }

        catch (Exception ex)
        {
            return Envelope<ValidateTaxpayerTinResponse>.Result.BadRequest(ex.Message, false);
        }
    }
}
