using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Common.Services
{
    /// <summary>
    /// Writes each error as its own SysExceptionErrorLog row and saves immediately.
    /// </summary>
    public class ExceptionLogService
    {
        private readonly IApplicationDbContext _dbcontext;
        private readonly IHttpContextAccessor? _httpContextAccessor;
        public ExceptionLogService(IApplicationDbContext dbcontext, IHttpContextAccessor? httpContextAccessor = null)
        {
            _dbcontext = dbcontext;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task LogExceptionError(string functionName, string actionType, string errorMessage, string? requestBody = null)
        {
            var newErrorMessage = new SysExceptionErrorLog 
            {
                ID = Guid.NewGuid(),
                FunctionName = functionName,
                ActionType = actionType,
                RequestBody = requestBody?? string.Empty,
                ErrorMessage = errorMessage
            };

            await _dbcontext.SysExceptionErrorLogs.AddAsync(newErrorMessage);
            // Saving here also commits any other pending changes tracked by the injected context.
            await _dbcontext.SaveChangesAsync();
        }

        /// <summary>
        /// Logs the exception under the request's path and method, with the request's query as the body.
        /// </summary>
        public void Log(Exception exception, IHttpContextAccessor httpContextAccessor)
        {
            var request = httpContextAccessor.HttpContext?.Request;
            _dbcontext.SysExceptionErrorLogs.Add(new SysExceptionErrorLog
            {
                ID = Guid.NewGuid(),
                FunctionName = request?.Path.Value ?? string.Empty,
                ActionType = request?.Method ?? string.Empty,
                RequestBody = request?.QueryString.Value ?? string.Empty,
                ErrorMessage = exception.ToString()
            });
            _dbcontext.SaveChangesAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Logs an exception under the feature it was raised in.
        /// </summary>
        public Task LogExceptionAsync(Exception exception, string featureName)
            => LogExceptionError(featureName, exception.GetType().Name, exception.ToString());

        /// <summary>
        /// Logs an exception under its feature and source, with the connection, terminal and any
        /// extra data as the body.
        /// </summary>
        public Task LogExceptionAsync(Exception exception, string featureName, string errorSource, string connectionId, string terminalId, object additionalData)
            => LogExceptionError(featureName, errorSource, exception.ToString(), System.Text.Json.JsonSerializer.Serialize(new { ConnectionId = connectionId, TerminalId = terminalId, AdditionalData = additionalData }));

        /// <summary>
        /// Logs an error raised on a device during an action, with its stack trace and full text as
        /// the body. Returns the ID of the stored row.
        /// </summary>
        public async Task<Guid> InsertLogAsync(string deviceName, string functionAction, string message, string? stackTrace, string detail)
        {
            var row = new SysExceptionErrorLog
            {
                ID = Guid.NewGuid(),
                FunctionName = deviceName,
                ActionType = functionAction,
                ErrorMessage = message,
                RequestBody = stackTrace + Environment.NewLine + detail
            };
            await _dbcontext.SysExceptionErrorLogs.AddAsync(row);
            await _dbcontext.SaveChangesAsync();
            return row.ID;
        }

        /// <summary>
        /// Logs an exception with the connection, company and terminal of the setup it ran under.
        /// </summary>
        public Task CreateExceptionLog(Exception exception, CheckWelroNiaSetupResponse? setup)
            => LogExceptionError(exception.TargetSite?.DeclaringType?.Name ?? string.Empty, exception.GetType().Name, exception.ToString(),
                System.Text.Json.JsonSerializer.Serialize(new { setup?.ConnectionID, setup?.CompanyID, setup?.TerminalID }));

        /// <summary>
        /// Logs a data problem found in a sync, not an exception: the category as the function, the
        /// message as the text, and the company, connection and payload as the body.
        /// </summary>
        public void QueueId1Info(string companyId, string category, string source, string message, string connectionId, object payload)
        {
            _dbcontext.SysExceptionErrorLogs.Add(new SysExceptionErrorLog
            {
                ID = Guid.NewGuid(),
                FunctionName = category,
                ActionType = source,
                ErrorMessage = message,
                RequestBody = System.Text.Json.JsonSerializer.Serialize(new { CompanyId = companyId, ConnectionId = connectionId, Payload = payload })
            });
            _dbcontext.SaveChangesAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Logs an exception under a reference, with extra detail as the body.
        /// </summary>
        public void StoreException(Exception exception, string reference, string extra)
        {
            _dbcontext.SysExceptionErrorLogs.Add(new SysExceptionErrorLog
            {
                ID = Guid.NewGuid(),
                FunctionName = reference,
                ActionType = exception.GetType().Name,
                ErrorMessage = exception.ToString(),
                RequestBody = extra
            });
            _dbcontext.SaveChangesAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Keeps a request as received: its source as the function, the payload as the body.
        /// </summary>
        public Task LogRequestAsync(string source, string payload)
            => LogExceptionError(source, "Request", string.Empty, payload);

        /// <summary>
        /// One row per step of a sync run: the step trail as the function, the step's message as the text.
        /// </summary>
        public async Task LogStep6Async(string executionSteps, string message)
        {
            if (!AmbientTransactionCompleted())
            {
                await LogExceptionError(executionSteps, "Step", message);
                return;
            }

            // A completed transaction scope takes no more work, and it commits only when the
            // caller disposes it: the step is written on a connection of its own, outside the
            // scope, without holding up the caller.
            var connectionString = _dbcontext.Database.GetConnectionString();
            var userId = _httpContextAccessor?.HttpContext?.User.FindFirst("UserId")?.Value ?? string.Empty;
            using (ExecutionContext.SuppressFlow())
            {
                _ = Task.Run(async () =>
                {
                    await using var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
                    await connection.OpenAsync();
                    await using var command = new Microsoft.Data.SqlClient.SqlCommand(
                        "INSERT INTO SysExceptionErrorLogs (ID, FunctionName, ActionType, RequestBody, ErrorMessage, CreatedBy, CreatedOn) VALUES (@ID, @FunctionName, 'Step', '', @ErrorMessage, @CreatedBy, GETDATE())", connection);
                    command.Parameters.AddWithValue("@ID", Guid.NewGuid());
                    command.Parameters.AddWithValue("@FunctionName", executionSteps);
                    command.Parameters.AddWithValue("@ErrorMessage", message);
                    command.Parameters.AddWithValue("@CreatedBy", userId);
                    await command.ExecuteNonQueryAsync();
                });
            }
        }

        /// <summary>
        /// True inside a transaction scope that was already marked complete.
        /// </summary>
        private static bool AmbientTransactionCompleted()
        {
            try
            {
                _ = System.Transactions.Transaction.Current;
                return false;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }

        /// <summary>
        /// The failure of a whole sync run, with the exception's full text as the body.
        /// </summary>
        public Task LogProcessAsync(string executionSteps, string message, Exception exception)
            => LogExceptionError(executionSteps, "Process", message, exception.ToString());
    }
}
