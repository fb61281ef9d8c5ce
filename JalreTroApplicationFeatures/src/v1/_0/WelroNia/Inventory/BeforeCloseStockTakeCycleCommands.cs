/*
 * Reports which terminals have recorded lines in a stock take cycle, as a check made before the
 * cycle is closed. The handler first checks the integration setup for the connection. It then
 * loads the cycle by connection and by cycle ID, and refuses a cycle that is missing or already
 * closed. Last, it reads the cycle's line headers and collects their distinct terminal IDs into
 * the response. The validator requires the connection, terminal and cycle IDs to be non-empty, and
 * any exception in the handler becomes a server error envelope that carries only the exception
 * message.
 */
using System.Data;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// ConnectionID limits the cycle lookup to one connection, and StockTakeCycleID names the
    /// cycle; the cycle ID is matched without regard to case.
    /// </summary>
    public class BeforeCloseStockTakeCycleCommand : IRequest<Envelope<BeforeCloseStockTakeCycleResponse>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string StockTakeCycleID { get; set; }
    }
    public class BeforeCloseStockTakeCycleHandler : IRequestHandler<BeforeCloseStockTakeCycleCommand, Envelope<BeforeCloseStockTakeCycleResponse>>
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IApplicationDbContext dbContext;
        private readonly IWelroNiaService welroNiaService;
        public BeforeCloseStockTakeCycleHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService , IConfiguration configuration)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.dbContext = dbContext;
            this.welroNiaService = welroNiaService;
        }

        public async Task<Envelope<BeforeCloseStockTakeCycleResponse>> Handle(BeforeCloseStockTakeCycleCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = httpContextAccessor.GetUserId();

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                // A store without the integration set up is not an error. Ok is returned with only
                // the setup result, so callers must read CheckWelroNiaSetup before trusting the
                // terminal fields.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<BeforeCloseStockTakeCycleResponse>.Result.Ok(new BeforeCloseStockTakeCycleResponse { CheckWelroNiaSetup = checkWelroNiaSetupResponse });
                }

                // The setup check can say the integration is set up and still return no current
                // connection; that case is a bad request, not Ok.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<BeforeCloseStockTakeCycleResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                }

                // Both sides are lowercased, so "ABC" and "abc" find the same cycle, while
                // ConnectionID must match exactly; FirstOrDefaultAsync returns the first matching
                // row, or null when no row matches.
                AcWelroNiaStockTakeCycle? existStockTakeC = await dbContext.AcWelroNiaStockTakeCycle.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeCycleID.ToLower() == request.StockTakeCycleID.ToLower()).FirstOrDefaultAsync();
                if (existStockTakeC == null)
                {
                    return Envelope<BeforeCloseStockTakeCycleResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTakeCycle), false);
                }

                // A closed cycle is refused here just as the close handler refuses it, so this
                // check and the close agree on which cycles can proceed.
                if (existStockTakeC.IsClosed == true)
                {
                    return Envelope<BeforeCloseStockTakeCycleResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_IsClosed, AppResources.Resource.WelroNia_StockTakeCycle + "[" + request.StockTakeCycleID + "]"), false);
                }

                // Line headers are matched by cycle ID alone, case-insensitively, with no
                // connection filter; if none match, the list is empty and the response reports
                // zero terminals.
                List<AcWelroNiaStockTakeCycleM> stockTakeCycleMList = await dbContext.AcWelroNiaStockTakeCycleM.Where(stc => stc.AcWelroNiaStockTakeCycleID.ToLower() == request.StockTakeCycleID.ToLower()).ToListAsync();

                var beforeCloseStockTakeCyclResponse = new BeforeCloseStockTakeCycleResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                };

                // Duplicates are dropped with an exact, case-sensitive comparison: headers from
                // terminals T1, T1 and T2 give TerminalList [T1, T2].
                foreach (var stockTakeCycleM in stockTakeCycleMList)
                {
                    bool existTerminal = beforeCloseStockTakeCyclResponse.TerminalList.Any(t => t == stockTakeCycleM.AcWelroNiaTerminalID);
                    if (!existTerminal)
                    {
                        beforeCloseStockTakeCyclResponse.TerminalList.Add(stockTakeCycleM.AcWelroNiaTerminalID);
                    }
                }

                // The count is taken after the duplicates are removed, so it counts distinct
                // terminals and not lines; in the example above it is 2.
                beforeCloseStockTakeCyclResponse.TotalTerminalSynced = beforeCloseStockTakeCyclResponse.TerminalList.Count;

                return Envelope<BeforeCloseStockTakeCycleResponse>.Result.Ok(beforeCloseStockTakeCyclResponse);

            }
            catch (Exception ex) { return Envelope<BeforeCloseStockTakeCycleResponse>.Result.ServerError(ex.Message, false); }
        }
    }

    // ✅ Response
    public class BeforeCloseStockTakeCycleResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        public int TotalTerminalSynced { get; set; } = 0;
        /// <summary>
        /// Starting as an empty list lets the loop call Add without a null check; on the not-set-up
        /// path the list stays empty and TotalTerminalSynced stays 0.
        /// </summary>
        public List<string> TerminalList { get; set; } = [];
    }

    // ✅ Validator
    public class BeforeCloseStockTakeCycleCommandValidator : AbstractValidator<BeforeCloseStockTakeCycleCommand>
    {
        public BeforeCloseStockTakeCycleCommandValidator()
        {
            // Each message fills a required-field template with resource text, and the second
            // format argument appends " ID".
            RuleFor(v => v.ConnectionID)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.TerminalID)
            .NotEmpty()
            .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_Terminal, " ID")));

            RuleFor(v => v.StockTakeCycleID)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockTakeCycleClosed, " ID")));
        }
    }
}
