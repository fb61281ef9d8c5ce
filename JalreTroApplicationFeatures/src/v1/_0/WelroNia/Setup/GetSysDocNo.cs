/*
 * Looks up one document numbering series for a connection, document type, company and location,
 * and returns it to the caller inside an Envelope. The handler runs a single read-only query and
 * maps the matching row to GetSysDocNoResponse, which carries the prefix, last number, digit
 * count, suffix and concurrency stamp. GetSysDocNoQueryValidator requires all four keys to be
 * non-empty. A missing series comes back as BadRequest, and any exception comes back as
 * ServerError.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    /// <summary>
    /// Returns the numbering series matching connection, document type, company and location, else
    /// the default series of the document type, as WelroNia_GenerateSysDocNo draws from.
    /// </summary>
    public class GetSysDocNoHandler : IRequestHandler<GetSysDocNoQuery, Envelope<GetSysDocNoResponse>>
    {
        /// <summary>
        /// The handler only reads through this context, and AsNoTracking keeps the loaded row out
        /// of the change tracker.
        /// </summary>
        private readonly IApplicationDbContext dbContext;

        public GetSysDocNoHandler(IApplicationDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<Envelope<GetSysDocNoResponse>> Handle(GetSysDocNoQuery request, CancellationToken cancellationToken)
        {
            // For example, with LocationID "L2" and rows for L1 (default) and L2, the L2 row ranks
            // 0 and is returned. With no L2 row, the default L1 row ranks 1 and is returned
            // instead. If several rows share a rank, this query does not fix which one comes back.
            try
            {
                // All keys compare exactly, with no case folding. The location's own series comes
                // before the default one.
                var sysDocNo = await dbContext.AcWelroNiaSysDocNo
                .AsNoTracking()
                .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID
                && c.DocType == request.DocType
                && c.AcDYMCompanyID == request.CompanyID
                && (c.AcLocationID == request.LocationID || c.IsDefault))
                .OrderBy(c => c.AcLocationID == request.LocationID ? 0 : 1)
                .FirstOrDefaultAsync();

                // Null means neither a row for this location nor a default row exists under this
                // connection, document type and company.
                if (sysDocNo == null)
                {
                    return Envelope<GetSysDocNoResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_SysDocNo));
                }

                return Envelope<GetSysDocNoResponse>.Result.Ok(GetSysDocNoResponse.MapFromEntity(sysDocNo));
            }
            catch (Exception ex)
            {
                // Every exception, including database failures, is turned into a ServerError
                // carrying the exception message and is not rethrown.
                return Envelope<GetSysDocNoResponse>.Result.ServerError(ex.Message);
            }
        }
    }

    /// <summary>
    /// All four keys are nullable here, and only the validator below demands values for them.
    /// </summary>
    public class GetSysDocNoQuery : IRequest<Envelope<GetSysDocNoResponse>>
    {
        public string? CompanyID { get; set; }
        public string? ConnectionID { get; set; }
        public string? DocType { get; set; }
        public string? LocationID { get; set; }
    }
    public class GetSysDocNoResponse
    {
        public string? SysDocNoID { get; set; }
        public string? ConnectionID { get; set; }
        public string? CompanyID { get; set; }
        public string? LocationID { get; set; }
        public string? DocType { get; set; }
        public string? Prefix { get; set; }
        public int LastNumber { get; set; }
        public int Digits { get; set; }
        public string? Suffix { get; set; }
        public bool IsDefault { get; set; }
        public string? ConcurrencyStamp { get; set; }

        /// <summary>
        /// Copies the entity field by field with no null check, so callers must pass a row that
        /// exists, as Handle does after its null test.
        /// </summary>
        public static GetSysDocNoResponse MapFromEntity(Domain.Entities.WelroNia.AcWelroNiaSysDocNo sysDocNo) => new()
        {
            SysDocNoID = sysDocNo.AcWelroNiaSysDocNoID,
            ConnectionID = sysDocNo.AcWelroNiaConnectionID,
            CompanyID = sysDocNo.AcDYMCompanyID,
            LocationID = sysDocNo.AcLocationID,
            DocType = sysDocNo.DocType,
            Prefix = sysDocNo.Prefix,
            LastNumber = sysDocNo.LastNumber,
            Digits = sysDocNo.Digits,
            Suffix = sysDocNo.Suffix,
            IsDefault = sysDocNo.IsDefault,
            ConcurrencyStamp = sysDocNo.ConcurrencyStamp
        };
    }

    public class GetSysDocNoQueryValidator : AbstractValidator<GetSysDocNoQuery>
    {
        public GetSysDocNoQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings. The message lambda builds
            // the localized text only when the rule fails.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DBConnection, " ID")));
            RuleFor(v => v.CompanyID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.Company_CompanyID));
            RuleFor(v => v.LocationID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location)));
            RuleFor(v => v.DocType).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.WelroNia_DocType));
        }
    }
}
