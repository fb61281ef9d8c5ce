/*
 * Handles a query for one stock transit document. It first checks the WelroNia setup for the
 * requested connection, then loads the header within the current connection, its lines and every
 * user, and maps them into a response model. If setup is missing, the result is Ok with an empty
 * document; a missing current connection or header gives BadRequest; any exception gives
 * ServerError with the exception message. The validator checks ConnectionID and nothing else.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /*** Request Model ***/
    public class GetStockTransitQuery : IRequest<Envelope<GetStockTransitResponse>>
    {
        /// <summary>
        /// Sent to CheckWelroNiaSetup, which resolves CurrentConnection; the validator rejects an
        /// empty value.
        /// </summary>
        public string ConnectionID { get; set; }
        /// <summary>
        /// Matched against the header id within the current connection and against the MID of each
        /// line.
        /// </summary>
        public string DocumentMID { get; set; }
    }

    /*** Handler Class ***/
    public class GetStockTransitHandler : IRequestHandler<GetStockTransitQuery, Envelope<GetStockTransitResponse>>
    {
        /// <summary>
        /// Both fields are set once in the constructor and read by Handle for the setup check and
        /// the three queries.
        /// </summary>
        private IApplicationDbContext dbContext;
        private IWelroNiaService welroNiaService;

        public GetStockTransitHandler(
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.dbContext = dbContext;
            this.welroNiaService = welroNiaService;
        }

        /// <summary>
        /// Steps run in order: setup check, header lookup, then lines and users, then mapping. Each
        /// early return skips the later queries.
        /// </summary>
        public async Task<Envelope<GetStockTransitResponse>> Handle(GetStockTransitQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper oh = new ObjectHelper();
            try
            {
                /* Get ERP Option */
                CheckWelroNiaSetupResponse csResult = await this.welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                /* Check WelroNia Setup */
                if (!csResult.IsWelroNiaSetup)
                {
                    // StockTransit here is a bare StockTransitERP with its defaults: TotalItem 0,
                    // an empty line list and "-" user fields. Callers must read CheckWelroNiaSetup
                    // to tell this apart from a real document.
                    return Envelope<GetStockTransitResponse>.Result.Ok(new GetStockTransitResponse
                    {
                        CheckWelroNiaSetup = csResult,
                        StockTransit = new StockTransitERP { }
                    });
                }
                else
                {
                    // This check must come before the header query, which reads
                    // CurrentConnection.AcWelroNiaConnectionID without a null check.
                    if (csResult.CurrentConnection == null)
                    {
                        return Envelope<GetStockTransitResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                    }
                }

                // Filtering on the connection as well as the MID means a document id that belongs
                // to another connection is treated as not found.
                AcWelroNiaStockTransitM dbStockTransitM = await this.dbContext.AcWelroNiaStockTransitM.Where(c => c.AcWelroNiaConnectionID == csResult.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaStockTransitMID == request.DocumentMID).FirstOrDefaultAsync();
                if (dbStockTransitM == null)
                {
                    // FirstOrDefaultAsync gives null when no header matches, so this branch covers
                    // both an unknown MID and a wrong connection.
                    return Envelope<GetStockTransitResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTransit), false);
                }

                /* Get ApplicationUser */
                List<ApplicationUser> dbUserList = await this.dbContext.Users.ToListAsync();
                /* Get AcWelroNiaStockTransitD */
                List<AcWelroNiaStockTransitD> dbStockTransitDList = await this.dbContext.AcWelroNiaStockTransitD.Where(c => c.AcWelroNiaStockTransitMID == request.DocumentMID).ToListAsync();

                /* Process Data */
                var processStockTransit = StockTransitERP.MapFromEntity(dbStockTransitM, dbStockTransitDList, dbUserList);

                /* Process Response */
                var response = new GetStockTransitResponse
                {
                    CheckWelroNiaSetup = csResult,
                    StockTransit = processStockTransit
                };

                /* Return Response */
                return Envelope<GetStockTransitResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This covers failures in the setup call, the three queries and the mapping alike,
                // and returns only the exception message.
                return Envelope<GetStockTransitResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /*** Response Model ***/
    public class GetStockTransitResponse
    {
        /// <summary>
        /// Returned on every Ok path, so callers can always check setup state.
        /// </summary>
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// Holds the default empty StockTransitERP when setup is missing.
        /// </summary>
        public StockTransitERP StockTransit { get; set; }
    }

    /***  StockTransit Model ***/
    public class StockTransitERP
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// Copied from the header's stored count, not counted from the lines.
        /// </summary>
        public int TotalItem { get; set; } = 0;
        /// <summary>
        /// Compares the stored TotalItem with the number of lines passed to MapFromEntity.
        /// </summary>
        public bool IsTotalItemMatch { get; set; } = false;
        public int Status { get; set; }
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string LocationToID { get; set; }
        public string LocationFromID { get; set; }
        public string LocationTransitID { get; set; }
        public string Remark { get; set; }
        public string CompanyID { get; set; }
        /// <summary>
        /// Needs both a PostDate and a non-empty PostMID; either one alone leaves it false.
        /// </summary>
        public bool IsSyncedToGalsaro { get; set; } = false;
        public DateTime? PostDate { get; set; }
        /// <summary>
        /// Holds the header's PostMID.
        /// </summary>
        public string PostDocumentNo { get; set; }
        public string ConcurrencyStamp { get; set; }
        /// <summary>
        /// The list handler passes no lines, so it stays empty there.
        /// </summary>
        public List<documentDERP> StockTransitDList { get; set; } = new List<documentDERP>();
        /// <summary>
        /// MapFromEntity always overwrites CreatedBy and ModifiedBy with the entity values, so
        /// these "-" defaults show only on an unmapped instance.
        /// </summary>
        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Maps a header and the given lines into the response model. The lines passed in decide
        /// IsTotalItemMatch. For example, TotalItem 5 with 4 lines gives false, and TotalItem 5
        /// with 5 lines gives true. IsSyncedToGalsaro is true only when PostDate is set and PostMID
        /// is non-empty. User names are matched case-insensitively through ToLower, and an id with
        /// no matching user shows as "-". A null ModifiedBy gives "-" for ModifiedByName.
        /// </summary>
        public static StockTransitERP MapFromEntity(AcWelroNiaStockTransitM documentM, List<AcWelroNiaStockTransitD> list, List<ApplicationUser> userList)
        {
            // LocationFromID comes from AcDYMLocationID, so the "from" side has no "From" in its
            // entity name.
            return new StockTransitERP
            {
                DocumentMID = documentM.AcWelroNiaStockTransitMID,
                DocumentDate = documentM.DocumentDate,
                Status = documentM.Status,
                ConnectionID = documentM.AcWelroNiaConnectionID,
                CompanyID = documentM.AcDYMCompanyID,
                TerminalID = documentM.AcWelroNiaTerminalID,
                LocationFromID = documentM.AcDYMLocationID,
                LocationToID = documentM.AcDYMLocationToID,
                LocationTransitID = documentM.AcDYMLocationTransitID,
                Remark = documentM.Remark,
                IsSyncedToGalsaro = documentM.PostDate == null ? false : (string.IsNullOrEmpty(documentM.PostMID) ? false : true),
                PostDate = documentM.PostDate,
                PostDocumentNo = documentM.PostMID,
                TotalItem = documentM.TotalItem,
                IsTotalItemMatch = documentM.TotalItem == list.Count,
                StockTransitDList = list.Select(x => documentDERP.MapFromEntity(x)).ToList(),
                ConcurrencyStamp = documentM.ConcurrencyStamp,
                CreatedBy = documentM.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                CreatedOn = documentM.CreatedOn,
                ModifiedBy = documentM.ModifiedBy,
                ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                ModifiedOn = documentM.ModifiedOn,
            };
        }
    }

    /// <summary>
    /// Line-level view of one stock transit detail row, built field by field from the entity.
    /// </summary>
    public class documentDERP
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public string StockID { get; set; }
        public string StockBarcode { get; set; }
        public string UnitID { get; set; }
        /// <summary>
        /// MapFromEntity assigns all fourteen properties, so these defaults apply only to instances
        /// built some other way.
        /// </summary>
        public decimal Quantity { get; set; } = 0;
        public int ItemNo { get; set; } = 0;
        public string Remark { get; set; }
        public DateTime? PostDate { get; set; }
        public bool IsMatch { get; set; } = false;
        public string MatchType { get; set; } = "";
        public string MatchDocumentNo { get; set; } = "";
        public int MatchItemNo { get; set; } = 0;
        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Straight one-to-one copy with no lookups or derived values, so every field depends only
        /// on the given row.
        /// </summary>
        public static documentDERP MapFromEntity(AcWelroNiaStockTransitD documentD)
        {
            return new documentDERP
            {
                DocumentMID = documentD.AcWelroNiaStockTransitMID,
                DocumentDID = documentD.AcWelroNiaStockTransitDID,
                StockID = documentD.AcDYMStockID,
                UnitID = documentD.AcDYMUOMID,
                StockBarcode = documentD.StockBarcode,
                Quantity = documentD.Quantity,
                ItemNo = documentD.ItemNo,
                Remark = documentD.Remark,
                PostDate = documentD.PostDate,
                IsMatch = documentD.IsMatch,
                MatchType = documentD.MatchType,
                MatchDocumentNo = documentD.MatchDocumentNo,
                MatchItemNo = documentD.MatchItemNo,
                ConcurrencyStamp = documentD.ConcurrencyStamp
            };
        }
    }

    /// <summary>
    /// Validates only ConnectionID; DocumentMID has no rule here.
    /// </summary>
    public class GetStockTransitQueryValidator : AbstractValidator<GetStockTransitQuery>
    {
        public GetStockTransitQueryValidator()
        {
            // The message nests two resource formats, inserting " ID" into the connection label
            // before the label goes into the required-item text.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
