/*
 * Builds the response for one stock take cycle. It first checks the setup for the request's
 * connection, then loads the cycle belonging to the current connection. Next it loads the cycle's
 * master documents left-joined to their detail lines and maps them, with all users, into the cycle
 * model along with document and quantity totals. The setup result decides whether an empty cycle,
 * a bad request or the full data is returned, and any exception becomes a server error carrying
 * only its message.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class GetStockTakeCycleHandler : IRequestHandler<GetStockTakeCycleQuery, Envelope<GetStockTakeCycleResponse>>
    {
        readonly IWelroNiaService _welroNiaService;
        readonly IApplicationDbContext _dbContext;

        public GetStockTakeCycleHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetStockTakeCycleResponse>> Handle(GetStockTakeCycleQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                // An incomplete setup still returns Ok, with an empty cycle, so callers must read
                // CheckWelroNiaSetup in the response to tell this apart from real data.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup) return Envelope<GetStockTakeCycleResponse>.Result.Ok(new GetStockTakeCycleResponse { CheckWelroNiaSetup = checkWelroNiaSetupResponse, StockTakeCycle = new StockTakeCycleERP() });

                // Setup is reported as done but no current connection came back, which is treated
                // as a bad request rather than a server error.
                if (checkWelroNiaSetupResponse.CurrentConnection == null) return Envelope<GetStockTakeCycleResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));

                // The cycle must match both the current connection and DocumentMID, so an ID
                // belonging to another connection is reported as not found.
                var stockTakeCycle = await _dbContext.AcWelroNiaStockTakeCycle.Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaStockTakeCycleID == request.DocumentMID).FirstOrDefaultAsync();

                if (stockTakeCycle == null) return Envelope<GetStockTakeCycleResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTakeCycleClosed));

                // The full user list is loaded once and handed to both the master mapper and the
                // cycle mapper.
                var dbUserList = await _dbContext.Users.ToListAsync();

                // Masters are matched by upper-casing both ID strings, so case does not matter.
                // GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer join that
                // yields one row per master and detail pair. For example, master A with two lines
                // and master B with none gives three rows, and B's row has null Details.
                var transactionMasters = await _dbContext.AcWelroNiaStockTakeCycleM.Where(m => m.AcWelroNiaStockTakeCycleID.ToUpper() == request.DocumentMID.ToString().ToUpper())
                                                             .GroupJoin(_dbContext.AcWelroNiaStockTakeCycleD,
                                                                     m => m.AcWelroNiaStockTakeCycleMID,
                                                                     d => d.AcWelroNiaStockTakeCycleMID,
                                                                     (m, transactionGroup) => new
                                                                     {
                                                                         m,
                                                                         transactionGroup
                                                                     })
                                                             .SelectMany(h => h.transactionGroup.DefaultIfEmpty(), (h, d) => new
                                                             {
                                                                 Master = h.m,
                                                                 Details = d
                                                             }).ToListAsync();

                // Regrouping the flat rows by master ID collapses them back to one entry per
                // master, two in the example above.
                var transactionGrouped = transactionMasters.GroupBy(x => x.Master.AcWelroNiaStockTakeCycleMID);

                // Masters are mapped with an empty detail list, because detail lines are carried
                // separately in Details.
                var Masters = transactionGrouped.Select(g => StockTakeCycleMERP.MapFromEntity(g.First().Master, new List<AcWelroNiaStockTakeCycleD>(), dbUserList)).ToList();

                // Maps one detail per joined row, so a master with no lines passes a null Details
                // here, giving three calls in the example.
                var Details = transactionMasters.Select(stcd => StockTakeCycleDERP.MapFromEntity(stcd.Details)).ToList();

                var stockTakeCycleERP = StockTakeCycleERP.MapFromEntity(stockTakeCycle, Masters, Details, dbUserList);

                // Counts distinct masters, not joined rows.
                stockTakeCycleERP.TotalDocuments = Masters.Count();

                // The quantity total is summed over every mapped detail row across all masters.
                stockTakeCycleERP.TotalQuantity = Details.Sum(x => x.Quantity);

                var response = new GetStockTakeCycleResponse { CheckWelroNiaSetup = checkWelroNiaSetupResponse, StockTakeCycle = stockTakeCycleERP };

                return Envelope<GetStockTakeCycleResponse>.Result.Ok(response);
            }
            catch (Exception exp)
            {
                return Envelope<GetStockTakeCycleResponse>.Result.ServerError(exp.Message);
            }
        }
    }
}
