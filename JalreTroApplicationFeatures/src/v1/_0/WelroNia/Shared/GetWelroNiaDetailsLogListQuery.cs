/*
 * Lists the audit log entries for one document detail, page by page. The validator requires the
 * document detail ID, the details type and the connection ID. The handler checks the connection
 * setup and loads all users. It then runs the WelroNia_GetWelroNiaDetailsLogList procedure through
 * Dapper inside a ReadCommitted transaction scope. Each returned row is mapped into a
 * WelroNiaDetailsLog, with creator and modifier IDs resolved to full names. Totals are taken from
 * the first row and wrapped with the rows into a PagedList.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Dapper;
using System.Transactions;
using Microsoft.Data.SqlClient;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1._0.WelroNia.Shared
{
    /// <summary>
    /// Procedure failures are logged and returned as ServerError. Any other failure returns
    /// ServerError without logging.
    /// </summary>
    public class GetWelroNiaDetailsLogListHandler : IRequestHandler<GetWelroNiaDetailsLogListQuery, Envelope<GetWelroNiaDetailsLogListResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetWelroNiaDetailsLogListHandler(
            IApplicationDbContext dbContext, IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService, IConfiguration configuration
            )
        {
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetWelroNiaDetailsLogListResponse>> Handle(GetWelroNiaDetailsLogListQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();

            try
            {
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(
                new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID }
            );
                // When setup is incomplete, the response holds the check result and the empty
                // LogList created by its initializer.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetWelroNiaDetailsLogListResponse>.Result.Ok(new GetWelroNiaDetailsLogListResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    }); ;
                }

                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetWelroNiaDetailsLogListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // All users are loaded once, so MapFromEntity can resolve names in memory for
                // every row. The cost of this grows with the user table.
                var dbUserList = await _dbContext.Users.ToListAsync();

                // These stay 0 and the list stays empty when the procedure returns no rows.
                var totalItems = 0;
                var totalPages = 0;
                var logList = new List<WelroNiaDetailsLog>();

                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // A failure in the procedure call is logged and returned as a server error.
                try
                {
                    // The scope is ReadCommitted with a two-minute timeout, and async flow is
                    // enabled because the query is awaited inside it.
                    using (var tranScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // The arguments are positional. Their order must match the procedure's
                            // parameter order, whatever the names.
                            string sql = "EXEC WelroNia_GetWelroNiaDetailsLogList @DocumentDID, @DetailsType, " +
                                "@PageNumber, @PagePerRow, @SearchText, @SortBy";

                            var parameters = new DynamicParameters();
                            parameters.Add("@DocumentDID", request.DocumentDID);
                            // DetailsType and SortBy are sent as strings, and a null SearchText or
                            // SortBy becomes "".
                            parameters.Add("@DetailsType", request.DetailsType, System.Data.DbType.String);
                            parameters.Add("@PageNumber", request.PageNumber);
                            parameters.Add("@PagePerRow", request.RowsPerPage);
                            parameters.Add("@SearchText", request.SearchText ?? "");
                            parameters.Add("@SortBy", request.SortBy ?? "", System.Data.DbType.String);

                            // Dapper's commandTimeout is in seconds, so the procedure may run up
                            // to 500 seconds.
                            var spResult = await sqlConnection.QueryAsync<AcWelroNiaDetailsAuditLog>(sql, parameters, commandTimeout: 500);

                            // Every row carries the same totals, so only the first row is read.
                            // With no rows, both totals become 0.
                            totalItems = spResult.FirstOrDefault()?.TotalItems ?? 0;
                            totalPages = spResult.FirstOrDefault()?.TotalPages ?? 0;

                            logList = spResult.Select(item =>
                            {
                                return WelroNiaDetailsLog.MapFromEntity(item, dbUserList);
                            }).ToList();

                            sqlConnection.Close();

                            // Complete is called only after mapping succeeds, so a mapping error
                            // leaves the scope to roll back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log entry uses the name "GetStoc2GoDetailsLogList" and stores the
                    // serialized exception and request.
                    await _exceptionLogService.LogExceptionError("GetStoc2GoDetailsLogList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetWelroNiaDetailsLogListResponse>.Result.ServerError(ex.Message, false);
                }

                // CurrentPage and TotalRowsPerPage echo the request, while TotalPages and
                // TotalRows come from the procedure.
                GetWelroNiaDetailsLogListResponse response = new GetWelroNiaDetailsLogListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    LogList = new PagedList<WelroNiaDetailsLog>()
                    {
                        CurrentPage = request.PageNumber,
                        TotalRowsPerPage = request.RowsPerPage,
                        TotalPages = totalPages,
                        TotalRows = totalItems,
                        Items = logList,
                    }
                };

                return Envelope<GetWelroNiaDetailsLogListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetWelroNiaDetailsLogListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// PageNumber, RowsPerPage, SearchText and SortBy, used by the handler, come from
    /// FilterableQuery.
    /// </summary>
    public class GetWelroNiaDetailsLogListQuery : FilterableQuery, IRequest<Envelope<GetWelroNiaDetailsLogListResponse>>
    {
        public string ConnectionID { get; set; }
        public string DocumentDID { get; set; }
        public string DetailsType { get; set; }
    }

    public class GetWelroNiaDetailsLogListResponse 
    {
        public JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public PagedList<WelroNiaDetailsLog> LogList { get; set; } = new PagedList<WelroNiaDetailsLog>();
    }

    /// <summary>
    /// Unset names and creator or modifier IDs show as "-", and quantities start at 0.
    /// </summary>
    public class WelroNiaDetailsLog
    {
        public string AuditLogID { get; set; }
        public string DocumentDID { get; set; }
        public string DetailsType { get; set; }

        public int TotalItem { get; set; } = 0;
        public string AuditLogType { get; set; }

        private decimal _OldQuantity = 0;
        public decimal OldQuantity { get => _OldQuantity; set => _OldQuantity = value; }

        private decimal _NewQuantity = 0;
        public decimal NewQuantity { get => _NewQuantity; set => _NewQuantity = value; }

        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";
        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Users are matched by comparing lowercased IDs, so "ABC" matches the user ID "abc". A
        /// missing user gives "-". A null ModifiedBy gives "-" without any lookup. CreatedBy is
        /// always looked up.
        /// </summary>
        public static WelroNiaDetailsLog MapFromEntity(AcWelroNiaDetailsAuditLog documentDLog, List<ApplicationUser> userList) {
            return new WelroNiaDetailsLog
            {
                AuditLogID = documentDLog.AcWelroNiaDetailsAuditLogID
                ,DocumentDID = documentDLog.AcWelroNiaDID,
                DetailsType = documentDLog.DetailsType,
                AuditLogType = documentDLog.AuditLogType,
                OldQuantity = documentDLog.OldQuantity,
                NewQuantity = documentDLog.NewQuantity,
                CreatedBy = documentDLog.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentDLog.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault()??"-",
                CreatedOn = documentDLog.CreatedOn,
                ModifiedBy = documentDLog.ModifiedBy,
                ModifiedByName = documentDLog.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentDLog.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault()??"-",
                ModifiedOn = documentDLog.ModifiedOn
            };
        }
    }

    /// <summary>
    /// Each of the three required fields has a single NotEmpty rule with a formatted "is required"
    /// message.
    /// </summary>
    public class GetWelroNiaDetailsLogListQueryValidator : AbstractValidator<GetWelroNiaDetailsLogListQuery>
    {
        public GetWelroNiaDetailsLogListQueryValidator()
        {
            RuleFor(v => v.DocumentDID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document," DID")));
            RuleFor(v => v.DetailsType).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DocType)));
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID)));
        }
    }
}
