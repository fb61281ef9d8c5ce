/*
 * Resolves the location entries the signed-in user may access for one connection. Handle passes a
 * fixed series of gates: a user ID from the request context, the setup check for
 * request.ConnectionID, the configuration row the connection names, and the user's link row for
 * that configuration. Only when all pass does it run a stored procedure on the shared database
 * inside a read-committed transaction scope. Inner failures are logged and rethrown, and the outer
 * catch turns any exception into a ServerError envelope.
 */
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Services;
using Dapper;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

/// <summary>
/// Returns the locations the signed-in user may access in the linked stock system. "Not set up" and
/// "not linked" are Ok responses with IsGalsaroUserLinked false. A missing connection or
/// configuration is a BadRequest.
/// </summary>
public class GetGalsaRoUserLocationAsAllowedListHandler(IWelroNiaService welroNiaService, IHttpContextAccessor httpContextAccessor, ExceptionLogService exceptionLogService,  IConfiguration configuration, IApplicationDbContext dbContext) : IRequestHandler<GetGalsaRoUserLocationAsAllowedListQuery, Envelope<GetGalsaRoUserLocationAsAllowedListResponse>> {
	private IWelroNiaService welroNiaService = welroNiaService;
	private IHttpContextAccessor httpContextAccessor = httpContextAccessor;
	private ExceptionLogService exceptionLogService = exceptionLogService;
	private IConfiguration configuration = configuration;
	private IApplicationDbContext dbContext = dbContext;

	public async Task<Envelope<GetGalsaRoUserLocationAsAllowedListResponse>> Handle(GetGalsaRoUserLocationAsAllowedListQuery request, CancellationToken cancellationToken) {
		string userId = httpContextAccessor.GetUserId();
		// Without a user ID the request ends here, before any service or database call.
		if (string.IsNullOrEmpty(userId)) return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId, false);

		ObjectHelper objectHelper = new();
		try {
			// check WelroNia Setup
			var checkWelroNiaSetup = await welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand() {
				ConnectionID = request.ConnectionID
			});

			// Setup is tested first, so the null-connection check below runs only for a set-up
			// connection, and there it gives BadRequest rather than an unlinked Ok.
			if (!checkWelroNiaSetup.IsWelroNiaSetup) {
				return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.Ok(new GetGalsaRoUserLocationAsAllowedListResponse() {
					CheckWelroNiaSetup = checkWelroNiaSetup,
					IsGalsaroUserLinked = false
				});
			}

			if (checkWelroNiaSetup.CurrentConnection == null) {
				return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
			}

			// check GalsaRo Configuration
			var galsaroConfigure = await dbContext.AcGalsaroConfigurations.Where(x => x.ID.ToString().ToLower() == checkWelroNiaSetup.CurrentConnection.AcGalsaroConfigurationID.ToLower()).FirstOrDefaultAsync();
			// Both IDs are compared as lower-cased text, so IDs that differ only in letter case
			// still match; when no row matches, the result is null.
			if (galsaroConfigure == null)
				return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_GalsaroConfigurationID), false);

			// check GalsaRo User linking
			var galsaroUser = await dbContext.AcGalsaroUsers.Where(x => x.AcERPUserID.ToLower() == userId.ToLower() && x.AcGalsaroConfigurationID.ToLower() == galsaroConfigure.ID.ToString().ToLower()).FirstOrDefaultAsync();
			// The link must match both the user and this configuration, ignoring case; when
			// several rows match, the first row the database returns is used. An unlinked user
			// gets an empty LocationAlloweds.
			if (galsaroUser == null) return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.Ok(new GetGalsaRoUserLocationAsAllowedListResponse() {
				CheckWelroNiaSetup = checkWelroNiaSetup,
				IsGalsaroUserLinked = false
			});

			// get List
			List<string> galsaRoLocationAllowedList = [];

			//get WelroNia Connection String
			string? welroNiaConnectionStr = configuration.GetConnectionString("MultiTenantSharedDbConnection");

			// A failure inside this block is logged and then passed on to the outer handler.
			try {
				using TransactionScope tranScope = new(TransactionScopeOption.Required, new TransactionOptions {
					IsolationLevel = IsolationLevel.ReadCommitted,
					Timeout = TimeSpan.FromMinutes(2)
				}, TransactionScopeAsyncFlowOption.Enabled);
				using SqlConnection sqlConnection = new(welroNiaConnectionStr);
				// Opening the connection inside the scope enlists it in the ambient transaction,
				// which the async-flow option carries across the await. The query reads the shared
				// database, not the configuration row's own connection string.
				sqlConnection.Open();

				var sql = "EXEC DYM_GetUserLocationAsList @ConnectionID, @GalsaRoUserID";
				DynamicParameters spParams = new DynamicParameters();
				// DbType.String sends both values to the procedure as Unicode text parameters.
				spParams.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, dbType: System.Data.DbType.String);
				spParams.Add("@GalsaRoUserID", galsaroUser.AcGalsaroUserID, dbType: System.Data.DbType.String);

				// QueryAsync<string> turns the first column of each row into a string, and
				// commandTimeout is in seconds. Zero rows give an empty list, and the user is
				// still reported as linked.
				var spResult = (await sqlConnection.QueryAsync<string>(sql, spParams, commandTimeout: 500));
				galsaRoLocationAllowedList = [.. spResult];

				sqlConnection.Close();
				// Complete lets disposal commit; if anything throws before this point, disposing
				// the scope rolls the transaction back.
				tranScope.Complete();
			} catch (Exception ex) {
				// The serialized exception and request are logged; if logging itself throws, that
				// exception reaches the outer catch in place of the original.
				await exceptionLogService.LogExceptionError("GetGalsaRoUserLocationAsList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
				throw;
			}

			GetGalsaRoUserLocationAsAllowedListResponse response = new() {
				CheckWelroNiaSetup = checkWelroNiaSetup,

				IsGalsaroUserLinked = true,
				LocationAlloweds = galsaRoLocationAllowedList
			};
			return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.Ok(response);
		} catch (Exception ex) {
			// Any failure, including one rethrown by the inner block, becomes a ServerError carrying
			// the exception message.
			return Envelope<GetGalsaRoUserLocationAsAllowedListResponse>.Result.ServerError(ex.Message, false);
		}
	}
}
