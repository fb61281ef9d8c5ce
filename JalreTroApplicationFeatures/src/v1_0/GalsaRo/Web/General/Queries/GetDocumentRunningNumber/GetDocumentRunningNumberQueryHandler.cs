/*
 * Works out the next document number for a document type, company and user. It resolves the
 * tenant's GalsaRo configuration, runs pfGetSystemDocument on the ERP database, and builds the
 * number from the first returned row whose Selected is "Y". When that row enables numbering by
 * year and month, a second procedure supplies year rows holding one next number per month, and the
 * column for the document date's month is used. Otherwise the row's own next number is used, with
 * the prefix and an optional date part formatted through YearMonthFormat. An unknown configuration
 * or an invalid format gives BadRequest.
 */
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetDocumentRunningNumber
{
    public class GetDocumentRunningNumberQueryHandler : IRequestHandler<GetDocumentRunningNumberQuery, Envelope<GetDocumentRunningNumberResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetDocumentRunningNumberQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetDocumentRunningNumberResponse>> Handle(GetDocumentRunningNumberQuery request, CancellationToken cancellationToken)
        {
            var response = new GetDocumentRunningNumberResponse();

            // Initialize GalsaRo Connection
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken: cancellationToken);

            // Tenant and configuration IDs are matched upper-cased on both sides; null stops the
            // request before any ERP call is made.
            if (galsaroConfig == null)
            {
                return Envelope<GetDocumentRunningNumberResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            string galsaroConStr;

            galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            string acDocumentDID = request.DocumentType;
            string acCompanyID = request.CompanyID;
            string acUserID = request.UserID;

            // The three values are passed positionally to the procedure as Dapper parameters whose
            // names match the placeholders.
            string sql = "EXEC dbo.pfGetSystemDocument @AcDocumentDID, @AcCompanyID, @AcUserID";

            // Get Conneciton string from Database.

            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Every row the procedure returns is mapped by column name onto
                // DocuemntPrefixInfo; below, only rows with Selected equal to "Y" are looked at.
                var queryResult = await conn.QueryAsync<DocuemntPrefixInfo>(sql, new { AcDocumentDID = acDocumentDID, AcCompanyID = acCompanyID, AcUserID = acUserID });

                if (queryResult != null)
                {
                    // Both paths at the end of the loop body break, so only the first row with
                    // Selected "Y" is used and any later selected rows are ignored.
                    foreach (var row in queryResult.Where(d => d.Selected == "Y"))
                    {
                        string sYearMonthFormatOutput = string.Empty;

                        // Taken from the chosen row whichever branch below fills documentNumber.
                        response.documetAsID = row.AcDocumentAsID;
                        // The date part stays empty when the row has no format or the request date
                        // is the default DateTime, so an unset date is never printed as a
                        // formatted minimum date. DateTime.ToString throws FormatException for an
                        // invalid custom format string, and the catch turns that into a BadRequest
                        // carrying the exception message.
                        try
                        {
                            // Custom Date Format
                            if (string.IsNullOrEmpty(row.YearMonthFormat) || request.DocumentDate == default)
                            {
                                sYearMonthFormatOutput = "";
                            }
                            else
                            { 
                                sYearMonthFormatOutput = request.DocumentDate.ToString(row.YearMonthFormat);
                            }
                        }
                        catch (Exception ex)
                        {
                            return Envelope<GetDocumentRunningNumberResponse>.Result.BadRequest(ex.Message, false);
                        }

                        //Enable by Year Month
                        if (row.EnableRunningNumberByYearMonth.ToString() == "Y")
                        {
                            // Year-month numbering applies when the row's flag, turned into a
                            // string, equals "Y". The second procedure is keyed by this row's
                            // AsID.
                            string yearMonthSql = "dbo.pfGetSystemDocumentYearMonth @AcDocumentAsID";
                            var yearMonthqueryResult = await conn.QueryAsync<DocuemntPrefixYearMonthInfo>(yearMonthSql, new { AcDocumentAsID = row.AcDocumentAsID });

                            // Stays false unless a returned year row matches the document date's
                            // year; it decides between the monthly number and the row's own
                            // number.
                            bool bFoundMatchYearMonthDetails = false;
                            string iYearMonthNextPossibleNumberOnly = string.Empty;

                            foreach (var yearMonthRow in yearMonthqueryResult)
                            {
                                // Year and month are read through the current thread culture's
                                // calendar. A culture whose default calendar is not Gregorian
                                // therefore gives different numbers to compare with YearID and the
                                // month columns.
                                if (Thread.CurrentThread.CurrentCulture.Calendar.GetYear(request.DocumentDate) == yearMonthRow.YearID)
                                {
                                    // Each month from 1 to 12 picks its own column; for example, a
                                    // document date in month 3 takes M03NextPossibleNumberOnly.
                                    // Each break leaves the year-row loop at the first matching
                                    // YearID.
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 1) // January 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M01NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 2) // February 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M02NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 3) // March 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M03NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 4) // April 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M04NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 5) // May 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M05NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 6) // June
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M06NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 7) // July 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M07NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 8) // August 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M08NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 9) // September 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M09NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 10) // October 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M10NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 11) // November 
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M11NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                    if (Thread.CurrentThread.CurrentCulture.Calendar.GetMonth(request.DocumentDate) == 12) // December        
                                    {
                                        iYearMonthNextPossibleNumberOnly = yearMonthRow.M12NextPossibleNumberOnly;
                                        bFoundMatchYearMonthDetails = true;
                                        break;
                                    }
                                }
                            }

                            // On a match, the result is the prefix plus the monthly number, with
                            // the formatted date between them when the row has a format. If a
                            // format is set but the request date is the default,
                            // sYearMonthFormatOutput is empty and the result is just prefix plus
                            // number.
                            if (bFoundMatchYearMonthDetails == true)
                            {
                                // Check whether Custome Date is Enabled
                                if (string.IsNullOrEmpty(row.YearMonthFormat))
                                {
                                    response.documentNumber = row.Prefix + iYearMonthNextPossibleNumberOnly;
                                }
                                else
                                {
                                    response.documentNumber = row.Prefix + sYearMonthFormatOutput + iYearMonthNextPossibleNumberOnly;
                                }

                            }
                            else
                            {
                                // Check whether Custome Date is Enabled
                                if (string.IsNullOrEmpty(row.YearMonthFormat) || request.DocumentDate == default)
                                {
                                    // No year row matched, so the row's own numbering is used.
                                    // NextPossibleNumber is taken as given when there is no date
                                    // part; otherwise the prefix, date part and
                                    // NextPossibleNumberOnly are joined. For example, prefix
                                    // "INV", date part "X" and number "0042" give "INVX0042".
                                    response.documentNumber = row.NextPossibleNumber;
                                }
                                else
                                {
                                    response.documentNumber = row.Prefix + sYearMonthFormatOutput + row.NextPossibleNumberOnly;
                                }
                            }

                            // Leaves the selected-row loop so that the general fallback below does
                            // not overwrite the year-month result.
                            break; // Exit FOR Loop as found and completed the job
                        }

                        // Check whether Custome Date is Enabled
                        if (string.IsNullOrEmpty(row.YearMonthFormat) || request.DocumentDate == default)
                        {
                            // Without year-month numbering the same fallback applies:
                            // NextPossibleNumber is used whole when no date part is wanted, and
                            // otherwise the number is rebuilt from the prefix, the formatted date
                            // and NextPossibleNumberOnly.
                            response.documentNumber = row.NextPossibleNumber;
                        }
                        else
                        {
                            response.documentNumber = row.Prefix + sYearMonthFormatOutput + row.NextPossibleNumberOnly;
                        }
                        break; // Exit FOR Loop as found and completed the job
                    }
                }
            }
            // Returns Ok even when no row had Selected "Y", leaving documentNumber and documetAsID
            // null.
            return Envelope<GetDocumentRunningNumberResponse>.Result.Ok(response);
        }
    }
}
