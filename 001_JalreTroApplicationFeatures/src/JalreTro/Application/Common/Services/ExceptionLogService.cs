using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Common.Services
{
    /// <summary>
    /// Writes each error as its own SysExceptionErrorLog row and saves immediately.
    /// </summary>
    public class ExceptionLogService
    {
        private readonly IApplicationDbContext _dbcontext;
        public ExceptionLogService(IApplicationDbContext dbcontext)
        {
            _dbcontext = dbcontext;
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
    }
}
