/*
 * Creates or edits a document number setup (prefix, last number, suffix, digits) for a company,
 * connection, location and document type. It also keeps one default per document type, company and
 * connection. The handler checks the connection, then loads the record to edit or rejects a
 * duplicate key combination. Next it decides whether this record is becoming the default and, if
 * so, clears the flag on one other default. Both changes go to the database in a single
 * SaveChangesAsync inside a transaction scope, and the result is returned as an Envelope.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Transactions;
using static System.Net.Mime.MediaTypeNames;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    /// <summary>
    /// Request data for the handler; SysDocNoID is read only when IsEdit is true.
    /// </summary>
    public class ModifySysDocNoCommand : IRequest<Envelope<CommonResponse>>
    {
        // For Update
        public string? SysDocNoID { get; set; }
     
        public string ConnectionID { get; set; }
        public string CompanyID { get; set; } 
        public string LocationID { get; set; }
        public string DocType { get; set; }
        public string? Prefix { get; set; }
        public int LastNumber { get; set; }
        /// <summary>
        /// Suffix defaults to an empty string rather than null when the caller does not set it.
        /// </summary>
        public string? Suffix { get; set; } = "";
        public int Digits { get; set; }
        public bool IsDefault { get; set; } = false;
        public string ConcurrenryStamp { get; set; }
        public bool IsEdit { get; set; } = false;
    }
   
    public class ModifySysDocNoHandler(IApplicationDbContext dbContext) : IRequestHandler<ModifySysDocNoCommand, Envelope<CommonResponse>>
    {
        private readonly IApplicationDbContext _dbContext = dbContext;
        public async Task<Envelope<CommonResponse>> Handle(ModifySysDocNoCommand request, CancellationToken cancellationToken)
        {
            try
            {      
                // Declare needed entity
                AcWelroNiaSysDocNo modifySysDocNo = new();
               
                

                // Validation Check

                // Validate connection exist
                AcWelroNiaConnections? connection = await _dbContext.AcWelroNiaConnections.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
                // The connection must exist before either the edit or create path runs.
                if (connection is null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // Declared checking default system doc no that need to change
                bool isNewDefaultSysDocNo = false;


                // Validate exist
                if (request.IsEdit)
                {
                    // Validate exist
                    AcWelroNiaSysDocNo? updateSysDocNo = await _dbContext.AcWelroNiaSysDocNo.Where(c => c.AcWelroNiaSysDocNoID.ToLower() == request.SysDocNoID.ToLower()).FirstOrDefaultAsync();
                    // The lookup matches on the ID alone, compared lower-cased. IDs created below
                    // are upper-cased, so a lower-case request ID still finds them.
                    if (updateSysDocNo is null)
                    {
                        return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, string.Format(Resource.Item_ContainA, Resource.WelroNia_SysDocNo, $"{Resource.Company_CompanyID} {request.CompanyID}, {Resource.WelroNia_DBConnection} {request.ConnectionID}, {Resource.WelroNia_DocType} {request.DocType}, {Resource.General_Location} {request.LocationID}")), false);
                    }

                    // Handle Default Check
                    if (updateSysDocNo.IsDefault == true && request.IsDefault == false)
                    {
                        // A default record cannot be turned off directly. It loses the flag only
                        // when another record becomes the default.
                        return Envelope<CommonResponse>.Result.BadRequest(Resource.ValidationError_ChangeDefaultStatusSysDocNo, false);
                    }
                    else if (updateSysDocNo.IsDefault == false && request.IsDefault == true)
                    {
                        // Only a switch from non-default to default triggers clearing another
                        // default; a record that stays default does not.
                        isNewDefaultSysDocNo = true;
                    }

                    // Company, connection and doc type are not changed on edit; location and the
                    // numbering fields are. This entity is tracked, so these assignments are
                    // saved.
                    updateSysDocNo.AcLocationID = request.LocationID;
                    updateSysDocNo.Prefix = request.Prefix;
                    updateSysDocNo.LastNumber = request.LastNumber;
                    updateSysDocNo.Suffix = request.Suffix;
                    updateSysDocNo.Digits = request.Digits;                
                    updateSysDocNo.IsDefault = request.IsDefault;
                    modifySysDocNo = updateSysDocNo;
                }
                else
                {
                    // Validate exist
                    AcWelroNiaSysDocNo? existSysDocNo = await _dbContext.AcWelroNiaSysDocNo.Where(c => c.DocType.ToUpper() == request.DocType.ToUpper() && c.AcWelroNiaConnectionID == request.ConnectionID && c.AcDYMCompanyID.ToUpper() == request.CompanyID.ToUpper() && c.AcLocationID.ToUpper() == request.LocationID.ToUpper()).FirstOrDefaultAsync();
                    // A create is rejected when a record already has the same doc type, company
                    // and location (all compared upper-cased) on the same connection.
                    if ((existSysDocNo is not null))
                    {
                        return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_IsExist, string.Format(Resource.Item_ContainA, Resource.WelroNia_SysDocNo, $"{Resource.Company_CompanyID} {request.CompanyID}, {Resource.WelroNia_DBConnection} {request.ConnectionID}, {Resource.WelroNia_DocType} {request.DocType}, {Resource.General_Location} {request.LocationID}")), false);
                    }

                    // Handle Default Check
                    if (request.IsDefault == true)
                    {
                        // A new record marked as default must take the flag from any existing
                        // default.
                        isNewDefaultSysDocNo = true;
                    }

                    // The ID, company, doc type and location are stored upper-cased, matching the
                    // upper-cased comparisons in the queries.
                    modifySysDocNo = new()
                    {

                        AcWelroNiaSysDocNoID = Guid.NewGuid().ToString().ToUpper(),
                        AcWelroNiaConnectionID = request.ConnectionID,
                        AcDYMCompanyID = request.CompanyID.ToUpper(),
                        DocType = request.DocType.ToUpper(),
                        LastNumber = request.LastNumber,
                        Prefix = request.Prefix,
                        Suffix = request.Suffix,
                        Digits = request.Digits,
                        AcLocationID = request.LocationID.ToUpper(),
                        IsDefault = request.IsDefault

                    };
                }


                // The search for the old default ignores location and excludes this record's ID.
                // Example: a new default for INV in company C01 clears the INV default of C01 on
                // the same connection, even at another location. Only the first match is cleared.
                if (isNewDefaultSysDocNo)
                {
                    // Get Existed Default SysDoc ID
                    AcWelroNiaSysDocNo? existDefaultSysDocNo= await _dbContext.AcWelroNiaSysDocNo.Where(c => c.DocType.ToUpper() == request.DocType.ToUpper() && c.AcDYMCompanyID.ToUpper() == request.CompanyID.ToUpper() && c.AcWelroNiaConnectionID == request.ConnectionID && c.IsDefault == true && c.AcWelroNiaSysDocNoID.ToUpper() != modifySysDocNo.AcWelroNiaSysDocNoID.ToUpper()).FirstOrDefaultAsync();
                    if (existDefaultSysDocNo is not null)
                    {
                        // This change is only tracked here; it is written by the same
                        // SaveChangesAsync below, so it commits or rolls back together with the
                        // main record.
                        existDefaultSysDocNo.IsDefault = false;
                        _dbContext.AcWelroNiaSysDocNo.Update(existDefaultSysDocNo);
                    }                    
                }


                // Async flow keeps the ambient transaction across the await; leaving the block
                // without Complete rolls it back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    if (request.IsEdit)
                    {  
                        _dbContext.AcWelroNiaSysDocNo.Update(modifySysDocNo);
                    }
                    else
                    {
                        _dbContext.AcWelroNiaSysDocNo.Add(modifySysDocNo);
                    }

                    // One save writes the new or edited record and any cleared default together.
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    scope.Complete();
                }

                // Id is not the record ID but a plain concatenation. Example: company C01,
                // connection X, doc type INV and location L1 give C01XINVL1.
                CommonResponse response = new()
                {
                    Id = modifySysDocNo!.AcDYMCompanyID + modifySysDocNo.AcWelroNiaConnectionID + modifySysDocNo.DocType + modifySysDocNo.AcLocationID,
                    Message = request.IsEdit ? string.Format(Resource.Item_Update_Successfully, $"{Resource.WelroNia_SysDocNo} {modifySysDocNo!.DocType} ({modifySysDocNo.AcLocationID})") : string.Format(Resource.Item_CreateSuccessfully, $"{Resource.WelroNia_SysDocNo} {modifySysDocNo!.DocType} (Location {request.LocationID})")
                };

                return Envelope<CommonResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {   
                // Any exception, including one from the save, is returned as a ServerError with
                // its message.
                return Envelope<CommonResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

}
