/*
 * Handles the QR taxpayer search. It builds a fresh MyInvoisClient from the base URL, endpoints
 * and bearer token in the request's client settings, decodes the Base64 QR payload and asks the
 * API for the taxpayer. A 200 reply with data is copied field by field into a TaxPayerInfo, while
 * any other status only reports its code. Exceptions, such as a null Client, return BadRequest
 * with the exception message.
 */
using MediatR;
using SmartEInvoiceRestClient.SmartEInvoiceRestClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.SearchTaxpayerQR;
public class SearchTaxpayerQRQueryHandler : IRequestHandler<SearchTaxpayerQRQuery, Envelope<SearchTaxpayerQRResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    // Constructor to enable Dependency Injection for ApplicationDbContext
    public SearchTaxpayerQRQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    // -----------
    // handler
    // -----------
    public async Task<Envelope<SearchTaxpayerQRResponse>> Handle(SearchTaxpayerQRQuery request, CancellationToken cancellationToken)
    {

        try
        {
            SearchTaxpayerQRResponse response = new SearchTaxpayerQRResponse();

            // The client is rebuilt on every call and stored back on the request, so the settings
            // in this payload, not any earlier client object, decide where the call goes and with
            // which token.
            request.Client.myAPIClient = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints, request.Client.BearerAccessToken);

            string decodedQRResult = EncryptionService.DecodeFromBase64(request.QRResult);

            var validationResponse = await request.Client.myAPIClient.SearchTaxpayerQR(decodedQRResult);

            // Both branches record the status code, but only a 200 reply with non-null Data fills
            // info, so callers must check info for null even when statusCode is 200.
            if (validationResponse.StatusCode == 200) {
              response.statusCode = validationResponse.StatusCode;
              if (validationResponse.Data != null) {
                response.info = new TaxPayerInfo();
                response.info.tin = validationResponse.Data.tin;
                response.info.name = validationResponse.Data.name;
                response.info.idType = validationResponse.Data.idType;
                response.info.idNumber = validationResponse.Data.idNumber;
                response.info.sst = validationResponse.Data.sst;
                response.info.email = validationResponse.Data.email;
                response.info.contactNumber =  validationResponse.Data.contactNumber;
                response.info.ttx = validationResponse.Data.ttx;
                response.info.businessActivityDescriptionBM = validationResponse.Data.businessActivityDescriptionBM;
                response.info.businessActivityDescriptionEN = validationResponse.Data.businessActivityDescriptionEN;
                response.info.msic = validationResponse.Data.msic;
                response.info.addressLine0 = validationResponse.Data.addressLine0;
                response.info.addressLine1 = validationResponse.Data.addressLine1;
                response.info.addressLine2 = validationResponse.Data.addressLine2;
                response.info.postalZone = validationResponse.Data.postalZone;
                response.info.city = validationResponse.Data.city;
                response.info.state = validationResponse.Data.state;
                response.info.country = validationResponse.Data.country;
                // The timestamp is copied as text; no parsing or time-zone handling happens here.
                response.info.generatedTimestamp = validationResponse.Data.generatedTimestamp;
              }
            } else {
              response.statusCode = validationResponse.StatusCode;
            }

            return Envelope<SearchTaxpayerQRResponse>.Result.Ok(response);
        }

        catch (Exception ex)
        {
            return Envelope<SearchTaxpayerQRResponse>.Result.BadRequest(ex.Message, false);
        }
    }
}
