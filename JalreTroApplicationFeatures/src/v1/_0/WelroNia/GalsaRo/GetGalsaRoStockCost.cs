/*
 * Answers a MediatR query for one stock item's purchase price from one supplier, read from a
 * per-company accounting database. The handler first asks IWelroNiaService whether the connection
 * is set up. It then loads the matching AcGalsaroConfigurations row through the application
 * DbContext to get a Base64-encoded connection string. Finally it calls a stored procedure over
 * that connection with Dapper, inside a ReadCommitted TransactionScope. The validator rejects a
 * query that has any of its five fields empty.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Data;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

/// <summary>
/// Looks up the supplier purchase cost of one stock item in the company's own accounting database.
/// A failed lookup is logged and answered with a server error; an item with no cost is
/// answered Ok with IsStockFound false and a cost of 0.
/// </summary>
public class GetGalsaRoStockCostHandler : IRequestHandler<GetGalsaRoStockCostQuery, Envelope<GetGalsaRoStockCostResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IApplicationDbContext _dbContext;

    public GetGalsaRoStockCostHandler(IWelroNiaService welroNiaService
    , ExceptionLogService exceptionLogService
    , IConfiguration configuration
    , IApplicationDbContext dbContext)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _dbContext = dbContext;

    }
    public async Task<Envelope<GetGalsaRoStockCostResponse>> Handle(GetGalsaRoStockCostQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper _objectHelper = new ObjectHelper();
        try
        {
            // The setup check must run first, because CurrentConnection supplies both the
            // configuration ID looked up next and the company ID passed to the procedure.
            CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            // An unset connection is not treated as an error here: the caller gets the same Ok
            // shape as an item with no cost, IsStockFound false and 0.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetGalsaRoStockCostResponse>.Result.Ok(new GetGalsaRoStockCostResponse
                {
                    IsStockFound = false,
                    StockCost = 0
                });
            }

            if(checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetGalsaRoStockCostResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
            }

            // Both sides are lowered before comparing, so IDs that differ only in letter case
            // still match; if several rows match, only the first is used.
            AcGalsaroConfigurations? galsaroConfigure = await _dbContext.AcGalsaroConfigurations.Where(x => x.ID.ToString().ToLower() == checkWelroNiaSetupResponse.CurrentConnection.AcGalsaroConfigurationID.ToLower()).FirstOrDefaultAsync();

            if(galsaroConfigure == null) return Envelope<GetGalsaRoStockCostResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_GalsaroConfigurationID), IsShowContactSupport: false);
            
            // These defaults survive when the procedure returns no row or a NULL value, giving
            // IsStockFound false and a cost of 0.
            decimal stockCost = 0;
			bool isStockFound = false;

            // Errors from decoding, connecting or running the procedure stop here, are logged and
            // answered as a server error, not as a not-found cost.
            try
            {
                string connectionString = EncryptionService.DecodeFromBase64(galsaroConfigure.GalsaroConStr);

                // Required joins an ambient transaction if one exists. Async flow lets the scope
                // stay current across the await below. The five-minute timeout matches the
                // 300-second command timeout on the query.
                using var tranScopeInner = new TransactionScope(
					TransactionScopeOption.Required,
					new TransactionOptions
					{
						IsolationLevel = IsolationLevel.ReadCommitted,
						Timeout = TimeSpan.FromMinutes(5)
					},
					TransactionScopeAsyncFlowOption.Enabled);

				using (SqlConnection sqlConnection = new SqlConnection(connectionString))
				{
					sqlConnection.Open();

					// Only the procedure name is given; the commandType argument below makes
					// Dapper run it as a stored procedure rather than as text.
					string sql = "pfGetStockPurchasePriceBySupplierID";

					DynamicParameters parameters = new DynamicParameters();
					// The company ID comes from the current connection, not from the request;
					// LocationID and SupplierID are sent as @AcLocationID and @AcSupplierID.
					parameters.Add("@AcCompanyID", checkWelroNiaSetupResponse.CurrentConnection.AcDYMCompanyID, dbType: System.Data.DbType.String);
					parameters.Add("@AcStockID", request.AcStockID, dbType: System.Data.DbType.String);
					parameters.Add("@AcStockUOMID", request.AcStockUOMID, dbType: System.Data.DbType.String);
					parameters.Add("@AcLocationID", request.LocationID, dbType: System.Data.DbType.String);
					parameters.Add("@AcSupplierID", request.SupplierID, dbType: System.Data.DbType.String);

					// Reads the first column of the first row as a nullable decimal, which is null
					// both when there is no row and when the value is NULL.
					decimal? spResult = await sqlConnection.QueryFirstOrDefaultAsync<decimal?>(
						sql,
						parameters,
						commandTimeout: 300,
						commandType: System.Data.CommandType.StoredProcedure);

					// A returned 12.50 gives found true and cost 12.50, while a returned 0 gives
					// found true and cost 0, so a zero price stays distinct from no price.
					if (spResult != null)
                    {
                        isStockFound = true;
						stockCost = spResult ?? 0;
					}

					sqlConnection.Close();
					// Complete marks the scope to commit when it is disposed; if an exception
					// skips this line, disposing the scope rolls it back.
					tranScopeInner.Complete();
				}

			}
			catch (Exception ex)
			{
				// Both the exception and the request are serialized to JSON, so the log keeps the
				// inputs that led to the failure.
				await _exceptionLogService.LogExceptionError("GetGalsaRoStockCostBySupplier", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
				return Envelope<GetGalsaRoStockCostResponse>.Result.ServerError(ex.Message, false);
			}

			GetGalsaRoStockCostResponse response = new GetGalsaRoStockCostResponse
			{
				StockCost = stockCost,
				IsStockFound = isStockFound
			};

			return Envelope<GetGalsaRoStockCostResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Failures before the inner try, such as the setup check or the configuration lookup,
            // reach here and are returned as server errors without being logged.
            return Envelope<GetGalsaRoStockCostResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// All five values are strings passed through unchanged; ConnectionID selects the setup, and the
/// other four become procedure parameters.
/// </summary>
public class GetGalsaRoStockCostQuery : IRequest<Envelope<GetGalsaRoStockCostResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public string SupplierID { get; set; }
}

/// <summary>
/// The defaults match the not-found answer, so a response built without setting either property
/// reads as no cost found.
/// </summary>
public class GetGalsaRoStockCostResponse
{
    public decimal StockCost { get; set; } = 0;
	public bool IsStockFound { get; set; } = false;
}

public class GetGalsaRoStockCostQueryValidator : AbstractValidator<GetGalsaRoStockCostQuery>
{
    public GetGalsaRoStockCostQueryValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only strings; the ConnectionID message
        // formats WelroNia_ConnectionID with " ID" as its argument.
        RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        RuleFor(v => v.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location)));
        RuleFor(v => v.AcStockUOMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("UOM ID")));
        RuleFor(v => v.AcStockID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Stock ID")));
        RuleFor(v => v.SupplierID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Supplier ID")));
    }
}
