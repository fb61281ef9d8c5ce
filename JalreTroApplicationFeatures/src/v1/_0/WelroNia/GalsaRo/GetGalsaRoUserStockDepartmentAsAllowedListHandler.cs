/*
 * Returns the stock departments the signed-in user may access. The gates run in the same order as
 * in the location handler: user ID, setup check, configuration row, then user link. Unlike that
 * handler, it reads a view on the database named by the configuration row's Base64-stored
 * connection string, inside a five-minute read-committed scope. A failure in that read is logged
 * and returned as a ServerError without rethrowing. Earlier failures reach the outer catch.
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

public class GetGalsaRoUserStockDepartmentAsAllowedListHandler(IWelroNiaService welroNiaService, IHttpContextAccessor httpContextAccessor, ExceptionLogService exceptionLogService,  IConfiguration configuration, IApplicationDbContext dbContext) : IRequestHandler<GetGalsaRoUserStockDepartmentAsAllowedListQuery, Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>> {
	private IWelroNiaService welroNiaService = welroNiaService;
	private IHttpContextAccessor httpContextAccessor = httpContextAccessor;
	private ExceptionLogService exceptionLogService = exceptionLogService;
	private IApplicationDbContext dbContext = dbContext;

	public async Task<Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>> Handle(GetGalsaRoUserStockDepartmentAsAllowedListQuery request, CancellationToken cancellationToken) {
		string userId = httpContextAccessor.GetUserId();
		// With no user ID, no setup or database lookup runs.
		if (string.IsNullOrEmpty(userId)) return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId, false);

		ObjectHelper objectHelper = new();
		try {
			// check WelroNia Setup
			var checkWelroNiaSetup = await welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand() {
				ConnectionID = request.ConnectionID
			});

			if (!checkWelroNiaSetup.IsWelroNiaSetup) {
				return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.Ok(new GetGalsaRoUserStockDepartmentAsAllowedListResponse() {
					CheckWelroNiaSetup = checkWelroNiaSetup,
					IsGalsaroUserLinked = false
				});
			}

			// This is reached only for a set-up connection; a missing connection here is a
			// BadRequest, not an unlinked Ok.
			if (checkWelroNiaSetup.CurrentConnection == null) {
				return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
			}

			// check GalsaRo Configuration
			var galsaroConfigure = await dbContext.AcGalsaroConfigurations.Where(x => x.ID.ToString().ToLower() == checkWelroNiaSetup.CurrentConnection.AcGalsaroConfigurationID.ToLower()).FirstOrDefaultAsync();
			// The IDs are compared as lower-cased text, so differences only in letter case still
			// match.
			if (galsaroConfigure == null)
				return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_GalsaroConfigurationID), false);

			// check GalsaRo User linking
			var galsaroUser = await dbContext.AcGalsaroUsers.Where(x => x.AcERPUserID.ToLower() == userId.ToLower() && x.AcGalsaroConfigurationID.ToLower() == galsaroConfigure.ID.ToString().ToLower()).FirstOrDefaultAsync();
			// The link row must match both the user and this configuration. An unlinked user gets
			// Ok with an empty StockDepartmentAlloweds.
			if (galsaroUser == null) return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.Ok(new GetGalsaRoUserStockDepartmentAsAllowedListResponse() {
				CheckWelroNiaSetup = checkWelroNiaSetup,
				IsGalsaroUserLinked = false
			});

			// get List
			List<GalsaRoStockDepartmentAllowed> galsaRoStockDepartmentAllowedList = [];

			try {
				// Decoding sits inside the inner try, so a bad Base64 value is logged and answered
				// as a ServerError, just like a query failure.
				string galsaroConnectionStr = EncryptionService.DecodeFromBase64(galsaroConfigure.GalsaroConStr);

				using TransactionScope tranScopeInner = new(TransactionScopeOption.Required, new TransactionOptions {
					IsolationLevel = IsolationLevel.ReadCommitted,
					Timeout = TimeSpan.FromMinutes(5)
				}, TransactionScopeAsyncFlowOption.Enabled);
				using SqlConnection sqlConnection = new(galsaroConnectionStr);
				// Opening after the scope is created enlists the connection in its transaction,
				// and the async-flow option keeps it across the await.
				sqlConnection.Open();

				// Only rows flagged IsAllow = 'Y' for the linked user are read. They are ordered
				// by level-2 parent and then by department ID, so departments under one parent
				// come out together.
				var sql = @"SELECT A.AcStockDepartmentID, A.AcStockDepartmentDesc, A.AcStockDepartmentIDParentIDLevel2 From Acvw_AcUserStockDepartmentAs_UserAllowed A Where A.AcUserID = @UserId And IsAllow = 'Y' Order By A.AcStockDepartmentIDParentIDLevel2, AcStockDepartmentID";
				DynamicParameters spParams = new DynamicParameters();
				// No DbType is given, so Dapper infers the parameter type from the value's runtime
				// type.
				spParams.Add("@UserId", galsaroUser.AcGalsaroUserID);

				// Dapper fills GalsaRoStockDepartmentAllowed properties by matching column names.
				// commandTimeout is in seconds, here 500 s.
				var spResult = (await sqlConnection.QueryAsync<GalsaRoStockDepartmentAllowed>(sql, spParams, commandTimeout: 500, commandType: System.Data.CommandType.Text));
				// The spread copies the mapped rows into a List; with no rows the list is empty
				// and the user still counts as linked.
				galsaRoStockDepartmentAllowedList = [.. spResult];

				sqlConnection.Close();
				// Completing before disposal commits; an exception before this point rolls the
				// scope back when it is disposed.
				tranScopeInner.Complete();
			} catch (Exception ex) {
				// If this logging call throws, the outer catch turns that exception into the
				// ServerError instead.
				await exceptionLogService.LogExceptionError("GetGalsaroStockDepartmentAllowedList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
				// As in the location list, a failure here ends the request after logging.
				return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.ServerError(ex.Message, false);
			}

			GetGalsaRoUserStockDepartmentAsAllowedListResponse response = new() {
				CheckWelroNiaSetup = checkWelroNiaSetup,

				IsGalsaroUserLinked = true,
				StockDepartmentAlloweds = galsaRoStockDepartmentAllowedList
			};
			return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.Ok(response);
		} catch (Exception ex) {
			// Catches failures from the setup service and the two database lookups, which happen
			// before the inner try.
			return Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>.Result.ServerError(ex.Message, false);
		}
	}
}
