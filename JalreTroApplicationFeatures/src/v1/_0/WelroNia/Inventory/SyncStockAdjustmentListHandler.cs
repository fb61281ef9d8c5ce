/*
 * Syncs stock adjustments for one connection by running a stored procedure in the shared database,
 * and reports a result row for each document. Handle first asks the service whether the connection
 * is set up. Only when setup is complete and a current connection exists does it run the
 * procedure, audit each successful row under the caller's user id, and return the rows. Failures
 * are logged and returned as a single failed row inside an Ok envelope, not thrown.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Data;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// The dependencies are injected and never reassigned, and the handler keeps no per-request state.
/// </summary>
public class SyncStockAdjustmentListHandler : IRequestHandler<SyncStockAdjustmentListCommand, Envelope<SyncResponseWelroNia>>
{
  #region Private Fields

  private readonly IHttpContextAccessor _httpContextAccessor;
  private readonly IApplicationDbContext _dbContext;
  private readonly IWelroNiaService _welroNiaService;
  private readonly IAuditService _auditService;
  private readonly ExceptionLogService _exceptionLogService;
  private readonly IConfiguration _configuration;

  #endregion Private Fields

  #region Constructors

  public SyncStockAdjustmentListHandler(
    IHttpContextAccessor httpContextAccessor
    , IApplicationDbContext dbContext
    , IWelroNiaService welroNiaService
    , IAuditService auditService
    , ExceptionLogService exceptionLogService
    , IConfiguration configuration
  )
  {
    _httpContextAccessor = httpContextAccessor;
    _dbContext = dbContext;
    _welroNiaService = welroNiaService;
    _auditService = auditService;
    _exceptionLogService = exceptionLogService;
    _configuration = configuration;
  }

  #endregion Constructors

  #region Public Methods

  /// <summary>
  /// Every path returns Ok except a missing current connection, which returns BadRequest. Callers
  /// must check IsSuccess on each row to tell a failure from a success.
  /// </summary>
  public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncStockAdjustmentListCommand request, CancellationToken cancellationToken)
  {
    // This line sits outside both try blocks, so an exception here reaches the caller without
    // being logged.
    var userId = _httpContextAccessor.GetUserId();

    try
    {
      var checkWelroNiaSetupReturned
          = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
          { ConnectionID = request.ConnectionID });

      // When setup is incomplete nothing is synced, and the setup result comes back with an empty
      // list.
      if (!checkWelroNiaSetupReturned.IsWelroNiaSetup)
          return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
          {
            CheckWelroNiaSetup = checkWelroNiaSetupReturned,
            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>()
          });

      // The procedure needs this connection's AcWelroNiaConnectionID, so a missing connection
      // stops the request here.
      if (checkWelroNiaSetupReturned.CurrentConnection == null) 
          return Envelope<SyncResponseWelroNia>.Result.BadRequest($"{string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)}");

      // The connection string names one shared database, and the connection is identified only
      // through the @ConnectionID parameter.
      var crmDBConnectionReturned = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

      const string sql = "WelroNia_SyncStockAdjustmentList";

      using var linkConnection = new SqlConnection(crmDBConnectionReturned);

      // Opening the connection is outside the inner try. A failure here reaches the outer catch,
      // whose result has no CheckWelroNiaSetup.
      await linkConnection.OpenAsync();

      var dynaMicParameters = new DynamicParameters();

      // This sends the ID from the setup check's current connection, not request.ConnectionID as
      // given.
      dynaMicParameters.Add("@ConnectionID", checkWelroNiaSetupReturned.CurrentConnection.AcWelroNiaConnectionID, DbType.String, ParameterDirection.Input);
      // A null or empty MID is sent as "", which the error rows below label "All".
      dynaMicParameters.Add("@SelectedDocumentMID", request.StockAdjustmentMID.IsNullOrEmpty() ? "" : request.StockAdjustmentMID, DbType.String, ParameterDirection.Input);

      try
      {
        // Dapper maps each row to ExecResponseWelroNia by column name. The timeout is in seconds,
        // so a run longer than 500 seconds fails with a SqlException.
        var resultSyncGalsaRoResponse = (await linkConnection.QueryAsync<ExecResponseWelroNia>(sql, dynaMicParameters, commandType: CommandType.StoredProcedure, commandTimeout: 500)).ToList();

        foreach (var record in resultSyncGalsaRoResponse)
        {
          // Only successful rows are audited, one entry each, keyed by DocumentMID. If an audit
          // call throws, the general catch replaces the whole result with one failed row, even
          // though earlier rows were already audited.
          if (record.IsSuccess)
          {
            await _auditService.LogAudit(_dbContext, "GalsaRo AcStockAdjustmentM, AcStockAdjustmentD", "Synced", record.DocumentMID, userId);
          }
        }

        var successWelroNia = new SyncResponseWelroNia
        {
          CheckWelroNiaSetup = checkWelroNiaSetupReturned,
          SyncGalsaRoResponseList = resultSyncGalsaRoResponse,
        };

        return Envelope<SyncResponseWelroNia>.Result.Ok(successWelroNia);
      }
      catch (SqlException databaseException)
      {
        // This catch must stay before the Exception catch, because C# rejects a derived-type catch
        // placed after its base type.
        await _exceptionLogService.LogExceptionError("Sync Stock Adjustment - Database Error", "ExecuteSyncStockAdjustment", JsonConvert.SerializeObject(databaseException), JsonConvert.SerializeObject(request));

        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
        {
          CheckWelroNiaSetup = checkWelroNiaSetupReturned,
          SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
          {
            new()
            {
              // Unlike the other error rows, which use the MID or "All", this row has an empty
              // DocumentMID.
              DocumentMID = "",
              IsSuccess = false,
              Message = $"Database operation failed: {databaseException.Message}"
            }
          }
        });
      }
      catch (Exception exception)
      {
        // This catches non-SQL failures from the query, the row mapping and the audit loop. The
        // setup result is already known here, so it is returned with the error row.
        await _exceptionLogService.LogExceptionError("Sync Stock Adjustment", nameof(Handle), JsonConvert.SerializeObject(exception), JsonConvert.SerializeObject(request));

        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
        {
          CheckWelroNiaSetup = checkWelroNiaSetupReturned,
          SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
          {
            new()
            {
              DocumentMID = request.StockAdjustmentMID.IsNullOrEmpty() ? "All" : request.StockAdjustmentMID,
              IsSuccess = false,
              Message = $"An unexpected error occurred: {exception.Message}"
            }
          }
        });
      }
    }
    catch (Exception exception)
    {
      // This also catches failures in the setup check and the connection open. CheckWelroNiaSetup
      // is left unset because it may never have been obtained.
      await _exceptionLogService.LogExceptionError("Resync Stock Adjustment", nameof(Handle), JsonConvert.SerializeObject(exception), JsonConvert.SerializeObject(request));

      // The row's message is the raw exception text.
      return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
      {
        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
        {
          new()
          {
            DocumentMID = request.StockAdjustmentMID.IsNullOrEmpty() ? "All" : request.StockAdjustmentMID,
            IsSuccess = false,
            Message = exception.Message
          }
        }
      });
    }
  }

  #endregion Public Methods
}
