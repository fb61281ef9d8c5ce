/*
 * Fetches one supplier goods-receive record and its detail lines for the connection chosen by the
 * WelroNia setup check. The handler first asks IWelroNiaService whether setup exists and which
 * connection is current. It then reads that connection's settings, every user, the master row and
 * its detail rows through IApplicationDbContext. These are handed to
 * SupGoodsReceiveRecordERP.MapFromEntity. Not-found and failure cases come back inside an Envelope
 * rather than as thrown exceptions.
 */
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1_0.WelroNia.Supplier
{
    /// <summary>
    /// ConnectionID goes to the setup check, which picks the current connection. DocumentMID is
    /// matched against the master row's ID within that connection.
    /// </summary>
    public class GetSupGoodsReceiveRecordQuery : IRequest<Envelope<GetSupGoodsReceiveRecordResponse>>
    {
        public string ConnectionID { get; set; }
        public string DocumentMID { get; set; }
    }

    public class GetSupGoodsReceiveRecordHandler : IRequestHandler<GetSupGoodsReceiveRecordQuery, Envelope<GetSupGoodsReceiveRecordResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;

        public GetSupGoodsReceiveRecordHandler(IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
        }

        /// <summary>
        /// Work runs in a fixed order: setup check, connection settings, users, master, then
        /// details. Each early exit returns before any later query runs.
        /// </summary>
        public async Task<Envelope<GetSupGoodsReceiveRecordResponse>> Handle(
               GetSupGoodsReceiveRecordQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();

            try
            {
                var checkWelroNiaSetupCommand = new CheckWelroNiaSetupCommand();
                checkWelroNiaSetupCommand.ConnectionID = request.ConnectionID;
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCommand);
                // A missing setup is not an error here. The caller gets the setup result plus an
                // empty record, so it can tell "not set up" apart from "not found".
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetSupGoodsReceiveRecordResponse>.Result.Ok(new GetSupGoodsReceiveRecordResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupGoodsReceiveRecord = new SupGoodsReceiveRecordERP()
                    });
                }
                else if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    // Setup exists but no current connection was resolved, so there is nothing to
                    // scope the settings or record lookups by.
                    return Envelope<GetSupGoodsReceiveRecordResponse>.Result.BadRequest(
                        string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                var connectionSettings = await _dbContext.AcWelroNiaSysSettings
                    .Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID)
                    .FirstOrDefaultAsync();
                // With no settings row for the connection, stock-department control stays off and
                // false is passed to the mapper.
                var isEnableStockDepartmentControl = false;
                if (connectionSettings != null)
                {
                    isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
                }

                // All users are loaded in full and passed to the mapper alongside the record.
                var dbUserList = await _dbContext.Users.ToListAsync();

                // The master lookup is scoped by both connection and document ID, so an ID that
                // belongs to another connection yields the same not-found result as an unknown ID.
                var dbSupGoodsReceiveRecordM = await _dbContext.AcWelroNiaSupGoodsReceiveRecordM
                    .Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID &&
                                c.AcWelroNiaSupGoodsReceiveRecordMID == request.DocumentMID).FirstOrDefaultAsync();
                if (dbSupGoodsReceiveRecordM == null)
                {
                    return Envelope<GetSupGoodsReceiveRecordResponse>.Result
                        .BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN));
                }

                // Detail rows are filtered by document ID alone; the connection scoping comes from
                // the master row already found above. An empty detail list is passed on as is.
                var dbSupGoodsReceiveRecordDList = await _dbContext.AcWelroNiaSupGoodsReceiveRecordD
                    .Where(c => c.AcWelroNiaSupGoodsReceiveRecordMID == request.DocumentMID).ToListAsync();

                var processSupGoodsReceiveRecord = SupGoodsReceiveRecordERP.MapFromEntity(dbSupGoodsReceiveRecordM, dbSupGoodsReceiveRecordDList, dbUserList, isEnableStockDepartmentControl);

                var response = new GetSupGoodsReceiveRecordResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGoodsReceiveRecord = processSupGoodsReceiveRecord
                };
                return Envelope<GetSupGoodsReceiveRecordResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception from the setup check, the queries or the mapping ends here, and
                // only its message is returned as a server error.
                return Envelope<GetSupGoodsReceiveRecordResponse>.Result
                    .ServerError(ex.Message);
            }
        }
    }

    public class GetSupGoodsReceiveRecordResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public SupGoodsReceiveRecordERP SupGoodsReceiveRecord { get; set; }
    }
}
