/*
 * Returns one stock category row by ID from a tenant's external database. The handler first checks
 * API access, then runs a dictionary of named async validations. Only when both pass does it load
 * the configuration, decode its connection string and query through the injected DapperHelper. The
 * connection string must be set on the helper before querying because the helper keeps it as
 * state.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Inventory;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using System.Net;
using AcStockCategoryObjects = JalreTro.Application.Common.Helpers.GalsaRo.Inventory.AcStockCategoryObjects;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Inventory.AcStockCategory.Queries;

public class GetById_AcStockCategory_Query : IRequest<Envelope<GetById_AcStockCategory_Response>> {

    public Guid AcGalsaroConfigurationID { get; set; }
    public string AcStockCategoryID { get; set; }
}

public class GetById_AcStockCategory_QueryHandler : IRequestHandler<GetById_AcStockCategory_Query, Envelope<GetById_AcStockCategory_Response>> {

    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetById_AcStockCategory_QueryHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper) {

        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetById_AcStockCategory_Response>> Handle(GetById_AcStockCategory_Query request, CancellationToken cancellationToken) {
        ValidatorHelper validatorHelper = new ValidatorHelper(_dbContext);
        //Validate if API Access is allowed
        var isApiAccessAllowed = await validatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
        // A blocked configuration ends the request with ServerError before any field validation
        // runs.
        if (!isApiAccessAllowed) return Envelope<GetById_AcStockCategory_Response>.Result.ServerError(AppResources.Resource.APIError_APIAccessBlocked);

        // Each entry pairs a field key with a deferred check and its error message. The lambdas
        // run only when Validate invokes them.
        var validations = new Dictionary<string, (Func<Task<bool>>, string)> {
            { "AcGalsaroConfigurationID", (() => validatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), AppResources.Resource.ValidationError_InvalidGalsaroConfigID) },
        };


        var validationErrors = await validatorHelper.Validate(validations);
        // Proceeds only when CheckValidationErrors is false. A null dictionary counts as no
        // errors.
        if (!CheckValidationErrors(validationErrors)) {


            GetById_AcStockCategory_Response response = new GetById_AcStockCategory_Response();



            // This lookup is synchronous and matches the Guid directly, unlike the async
            // validation calls.
            AcGalsaroConfigurations galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID);
            string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            // The ID is bound as the @AcStockCategoryID parameter from the anonymous object, not
            // concatenated into the SQL text.
            string sql = "SELECT * FROM AcStockCategory WHERE AcStockCategoryID = @AcStockCategoryID";
            string stockCategoryId = request.AcStockCategoryID;


            // This must precede the query. Without it the helper would use whatever connection
            // string it held before.
            _dapperHelper.SetConnectionString(galsaroConStr);
            var queryResult = await _dapperHelper.QuerySingleAsync<AcStockCategoryObjects.AcStockCategory>(sql, new { AcStockCategoryID = stockCategoryId });

            // With no row, data stays null and the envelope is still Ok.
            if (queryResult != null) {
                response.data = queryResult;
            }

            return Envelope<GetById_AcStockCategory_Response>.Result.Ok(response);
        }

        // Validation failures are returned keyed by field with status 422.
        return Envelope<GetById_AcStockCategory_Response>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity);
    }

    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors) => validationErrors != null && validationErrors.Any();

}
