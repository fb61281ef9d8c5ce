/*
 * Builds a rendered Stimulsoft report for one request and returns the saved document bytes. It
 * finds the tenant's configuration row through EF Core and base64-decodes its connection string.
 * With that it loads a GZip-compressed, XML-wrapped report template and fills a shared DataSet
 * with named tables. Fixed tables come from company, user and constant-parameter queries, and the
 * report's own data sources come from stored procedures listed in AcReportQuery for the template's
 * object ID. FilterReportFilters turns the request's filter into named procedure arguments, and
 * OnlyGetUsedParametersForStoredProcedure trims them per procedure. All tables must be registered
 * through DoRegisterData before RegData and Render run, and any exception in Handle becomes a
 * BadRequest envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Domain.Entities;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Dictionary;
using System.Data;
using System.Reflection;
using Stimulsoft.Report.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportData
{
    /// <summary>
    /// The filter object and the DataSet are instance fields rather than locals, so the private
    /// helpers write into them without returning anything. Both only grow or get overwritten during
    /// Handle, and nothing in this class resets them.
    /// </summary>
    public class GetReportDataQueryHandler : IRequestHandler<GetReportDataQuery, Envelope<GetReportDataResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Holds the SQL IN fragments that FilterReportFilters builds, one property per filter
        /// dimension. A null property means that dimension was not filtered, and that is what picks
        /// the "N" flag and an empty fragment for the matching parameter pair.
        /// </summary>
        private GalsaRoReportFilter galsaRoReportFIlter { get; set; } = new GalsaRoReportFilter();
        /// <summary>
        /// Every table the report binds to ends up here, keyed by table name, and the whole set is
        /// handed to the report in one RegData call.
        /// </summary>
        DataSet FdsReport = new DataSet();

        public GetReportDataQueryHandler(
            IApplicationDbContext dbContext
        )
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Public wrapper over FdsReport; DoRegisterData and the RegData call both go through it,
        /// so they see the same DataSet.
        /// </summary>
        public DataSet dsReport {
            get => FdsReport;
            set => FdsReport = value;
        }

        /// <summary>
        /// The order matters: the template row yields the object ID that selects the data sources,
        /// and every table must be in dsReport before the dictionary sync, RegData and Render. The
        /// configuration match compares TenantID and ID as upper-cased strings, so the request
        /// values are matched case-insensitively.
        /// </summary>
        public async Task<Envelope<GetReportDataResponse>> Handle(GetReportDataQuery request, CancellationToken cancellationToken)
        {
            try
            {
                string dataSourceConditionSQL = string.Empty;
                Stimulsoft.Base.StiLicense.Key = "YOUR_STIMULSOFT_LICENSE_KEY";

                // Create new report object
                StiReport report = new StiReport();

                // Filled from the template row; it keys both the special-case check and the
                // AcReportQuery lookup, so those steps must come after the template query.
                string ReportObjectID = string.Empty;

                List<ReportQueryInfo> queryInfos = new List<ReportQueryInfo>();

                GetReportDataResponse response = new GetReportDataResponse();

                // Step 1: Get Galsaro configurations
                AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations
                        .Where(dc =>
                            dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                        .FirstOrDefaultAsync(cancellationToken);

                // Use Dapper to query the database
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // If no configuration row matched, galsaroConfig is null and reading
                    // GalsaroConStr for this connection throws, which the catch turns into
                    // BadRequest. Dapper's QuerySingleAsync throws unless exactly one row matches
                    // the ID, so a missing or duplicated template also ends in BadRequest.
                    AcReport queryResult = await conn.QuerySingleAsync<AcReport>(
                        "SELECT AcObjectID, ReportFormat FROM AcReportFormatCompressed WHERE AcReportFormatID = @ReportID",
                        new { ReportID = request.ReportID }
                    );

                    byte[] reportBytes = Array.Empty<byte>();
                    // This instance is replaced by the deserialized one below; it exists only so
                    // the variable is assigned.
                    SerializeStiReportFormat pStiRpt = new SerializeStiReportFormat();

                    // Convert to list
                    if (queryResult != null)
                    {
                        reportBytes = queryResult.ReportFormat;
                        ReportObjectID = queryResult.AcObjectID;
                    }

                    // The stored column is GZip-compressed UTF-8 XML; Decompress yields the XML
                    // text and XmlSerializer maps it onto SerializeStiReportFormat, whose
                    // ReportFormat holds the template bytes.
                    pStiRpt = DeserializeObjectCustom<SerializeStiReportFormat>(Decompress(reportBytes));

                    // Loads the template layout from those bytes.
                    report.Load(pStiRpt.ReportFormat);
                    // Removes the template's own database connections, so its data sources can
                    // only be filled from the DataSet registered later.
                    report.Dictionary.Databases.Clear();
                }

                // Returns either an empty string or a fixed " AND DataSourceName = ..." clause
                // that is appended to the next query's WHERE.
                dataSourceConditionSQL = await GetSpecialCaseCondtionForReport(ReportObjectID, request.ReportFiltering);

                // Step 2: Use Dapper to query the database
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // The aliases rename the columns to ReportQueryInfo's property names so Dapper
                    // can map them. Each row names a report data source, the query text that lists
                    // its parameters, and the stored procedure to run.
                    IEnumerable<ReportQueryInfo> queryResult = await conn.QueryAsync<ReportQueryInfo>(
                        "SELECT DataSourceName, SystemQueryReference AS ReportQuery, SystemQueryName AS ReportStoreProd FROM AcReportQuery WHERE AcObjectID = @AcObjectID " + dataSourceConditionSQL,
                        new { AcObjectID = ReportObjectID }
                    );

                    // Convert to list
                    if (queryResult != null)
                    {
                        queryInfos = queryResult.ToList();
                    }
                }

                // Step 4: Use Dapper to query the database
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // The company profile is registered as its own table, whatever filter the
                    // request carries.
                    IEnumerable<CompProfile> queryResult = await conn.QueryAsync<CompProfile>(
                        "SELECT a.* FROM Acvw_StdRptCompanyProfile a WHERE a.AcCompanyID = @AcCompanyID",
                        new { AcCompanyID = request.ReportFiltering.AcCompanyID }
                    );

                    // Convert to list
                    if (queryResult != null)
                    {
                        // This empty table is discarded; ListObj2Dt builds the one actually
                        // registered.
                        DataTable dt = new DataTable();
                        dt = ListObj2Dt(queryResult.ToList());

                        // The name must match the data source name the template uses;
                        // DoRegisterData replaces any table already under that name.
                        DoRegisterData(dt, "Company Profile");
                    }
                }


                // Step 5: Use Dapper to query the database
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // One row with the requesting user's ID and name, registered as "User Profile"
                    // for the template to print.
                    IEnumerable<UserProfile> queryResult = await conn.QueryAsync<UserProfile>(
                        "SELECT AcUserID, AcUserName FROM AcUser WHERE AcUserID = @AcUserID",
                        new { AcUserID = request.ReportFiltering.AcUserID }
                    );

                    // Convert to list
                    if (queryResult != null)
                    {
                        DataTable dt = new DataTable();
                        dt = ListObj2Dt(queryResult.ToList());

                        DoRegisterData(dt, "User Profile");
                    }
                }


                // Built once and shared by all data sources; each procedure then receives only the
                // entries its query text names.
                Dictionary<string, object> parameters = await FilterReportFilters(galsaroConfig, request.ReportFiltering);

                foreach (var queryInfo in queryInfos)
                {
                    // ReportQuery is only scanned for @names here; it is never executed.
                    Dictionary<string, object> usedParameters = await OnlyGetUsedParametersForStoredProcedure(queryInfo.ReportQuery, parameters);
                    // Passes GalsaroConStr still encoded, because ExecuteStoredProcedure decodes
                    // it itself.
                    DataTable dt = await ExecuteStoredProcedure(galsaroConfig.GalsaroConStr, queryInfo.ReportStoreProd, usedParameters);
                    // A null table means the procedure call threw; that data source is skipped and
                    // the report renders without it instead of failing the request.
                    if (dt != null)
                    {
                        // Registering under DataSourceName lets the template's data source of the
                        // same name bind to the result.
                        DoRegisterData(dt, queryInfo.DataSourceName);
                    }
                }

                // Step 6: Use Dapper to query the database
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Selects one constant row whose values come from literals and the server's
                    // current date, not from the request.
                    IEnumerable<ReportParamCustStatementList> queryResult = await conn.QueryAsync<ReportParamCustStatementList>(
                        "SELECT '' FilterString, GetDate() DateFrom, GetDate() DateTo, '' TermOption, '' ReportTypeOption, '0' IsShowAllowPrintOnly, '0' IsSuppressZero, 'HQ' AcCompanyID"
                    );

                    // Convert to list
                    if (queryResult != null)
                    {
                        DataTable dt = new DataTable();
                        dt = ListObj2Dt(queryResult.ToList());

                        // Registered as "ReportParams"; a later registration under that name would
                        // replace it.
                        DoRegisterData(dt, "ReportParams");
                    }
                }

                // Synchronize dictionary
                report.Dictionary.Synchronize(StiDataSourceSynchronizationMode.Default);

                // Change Report Properties
                DoChangeReportProperties(report);

                // Register report data
                report.RegData(dsReport, false);

                // Render report
                report.Render();

                StiPdfExportSettings settings = new StiPdfExportSettings();
                StiPdfExportService service = new StiPdfExportService();
                using (MemoryStream stream = new MemoryStream())
                {
                    // SaveDocument writes the rendered document, so Render must have run first;
                    // ToArray copies the bytes out before the stream is disposed.
                    report.SaveDocument(stream);
                    response.reportStream = stream.ToArray();
                }

                // A successful result carries the document bytes in reportStream.
                return Envelope<GetReportDataResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Only the exception message goes back to the caller; failures from any step
                // above, including DoRegisterData, arrive here.
                return Envelope<GetReportDataResponse>.Result.BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Walks every component of the loaded template. Rich-text boxes bound to
        /// Company_Profile.ReportHeader are allowed to grow in height and render WYSIWYG, so the
        /// header text is not clipped. Components bound to anything else are left as the template
        /// defines them.
        /// </summary>
        private void DoChangeReportProperties(StiReport rptTarget)  
        {           
            foreach (StiComponent comp in rptTarget.GetComponents())
            {
                if (comp is StiRichText stiRichText)
                {
                    // Test its DataColumn property
                    if (stiRichText.DataColumn == "Company_Profile.ReportHeader")
                    {
                        stiRichText.GrowToHeight = true;
                        stiRichText.Wysiwyg = true;
                    }
                }
            }
        }

        /// <summary>
        /// This is the one entry point for tables into dsReport. The table takes the given name,
        /// and an existing table of that name is removed first, so registering a name twice keeps
        /// only the latest data.
        /// </summary>
        private void DoRegisterData(DataTable dt, string sDataTableName)
        {
            try
            {
                // Overrides the type name ListObj2Dt gave the table, so the report sees the data
                // source name instead.
                dt.TableName = sDataTableName;
                if (dsReport.Tables[sDataTableName] != null)
                {
                    // Constraints on every table are cleared before removal, because
                    // DataTableCollection.Remove refuses a table that constraints still tie to
                    // other tables.
                    foreach (DataTable dtTemp in dsReport.Tables)
                    {
                        dsReport.Tables[dtTemp.TableName].Constraints.Clear();
                    }
                    dsReport.Tables.Remove(sDataTableName);               
                }
                // DataTableCollection.Add throws for a duplicate name or for a table already owned
                // by another DataSet; the tables passed here are freshly built, and the removal
                // above clears the name.
                dsReport.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Rewraps as a plain Exception with the same message, which Handle's catch turns
                // into BadRequest.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Converts a list of objects to a DataTable by reflection: one column per public instance
        /// property, and one row per item in list order. An empty list gives a table with columns
        /// but no rows, so the template still sees the schema.
        /// </summary>
        private DataTable ListObj2Dt<T>(List<T> list)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);

            // Get all the properties
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo prop in props)
            {
                // Use Nullable.GetUnderlyingType to handle nullable types
                Type columnType = prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)
                    ? Nullable.GetUnderlyingType(prop.PropertyType)
                    : prop.PropertyType;

                // Columns are added in props order, and the row arrays below are filled in that
                // same order, which keeps values aligned with their columns.
                dataTable.Columns.Add(prop.Name, columnType);
            }

            foreach (T item in list)
            {
                // For example, a row type with properties AcUserID and AcUserName gives a
                // two-element array holding those two values.
                object[] values = new object[props.Length];
                for (int i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }

                dataTable.Rows.Add(values);
            }

            return dataTable;
        }

        /// <summary>
        /// Building an XmlSerializer with extra types is costly, so one instance per target type is
        /// kept for the life of the process; ConcurrentDictionary lets parallel requests share it.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, XmlSerializer> SerializerCache = new System.Collections.Concurrent.ConcurrentDictionary<Type, XmlSerializer>();

        private static T DeserializeObjectCustom<T>(string xml)
        {
            // The nested types of T are passed as extra known types, so XML that contains them can
            // also be deserialized.
            XmlSerializer serializer = SerializerCache.GetOrAdd(typeof(T), t => new XmlSerializer(t, t.GetNestedTypes()));

            // The XML is re-encoded as UTF-8 bytes, matching how Decompress decoded it.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Inflates a GZip byte array and decodes the result as UTF-8 text.
        /// </summary>
        private string Decompress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
            {
                // Chunk size for reading; it limits only how much is copied per pass, not the size
                // of the result.
                int bufferSize = 30000;
                byte[] buffer = new byte[bufferSize];

                using (MemoryStream resultStream = new MemoryStream())
                {
                    int bytesRead;
                    do
                    {
                        // Read can return fewer bytes than requested before the end, so the loop
                        // keeps reading until it returns 0.
                        bytesRead = gs.Read(buffer, 0, buffer.Length);
                        if (bytesRead > 0)
                        {
                            resultStream.Write(buffer, 0, bytesRead);
                        }
                    } while (bytesRead > 0);

                    // Decodes all decompressed bytes at once, so a multi-byte UTF-8 character
                    // split across two reads stays intact.
                    return Encoding.UTF8.GetString(resultStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Turns the request's filter into stored-procedure arguments. Each dimension follows one
        /// pattern: an explicit selection wins, otherwise an inclusive From/To range is resolved to
        /// IDs with a query, and either way the result becomes a quoted " Column IN (...)"
        /// fragment. Each dimension adds a pair, the fragment plus "Y", or an empty string plus
        /// "N". Dictionary.Add throws on a repeated key, so each key may be added at most once per
        /// call.
        /// </summary>
        private async Task<Dictionary<string, object>> FilterReportFilters(AcGalsaroConfigurations galsaroConfig, ReportFilter reportFilter)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            //Filter for all type
            if (reportFilter.FilterCriteriaType == 1)
            {
                // The selection list is checked first, so any From/To bounds sent alongside it are
                // ignored.
                if (!reportFilter.CustomersSelected.IsNullOrEmpty() && reportFilter.CustomersSelected.Count > 0)
                {
                    // For example, selected IDs A1 and B'2 give " AcCustomerID IN ('A1','B''2')",
                    // where the embedded quote is doubled.
                    galsaRoReportFIlter.CustomersFilter = " AcCustomerID IN (" + string.Join(",", reportFilter.CustomersSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
                }
                else if (!reportFilter.CustomerFrom.IsNullOrEmpty() && !reportFilter.CustomerTo.IsNullOrEmpty())
                {
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        // The bounds are compared as names, not IDs, using the database's string
                        // ordering, and both ends are included.
                        var customersToFIlter = await conn.QueryAsync<string>(
                            "SELECT AcCustomerID FROM AcCustomer WHERE AcCustomerName >= @CustomerFrom AND AcCustomerName <= @CustomerTo ORDER BY AcCustomerName",
                            new { CustomerFrom = reportFilter.CustomerFrom, CustomerTo = reportFilter.CustomerTo }
                        );

                        // Convert to list
                        if (customersToFIlter != null)
                        {
                            galsaRoReportFIlter.CustomersFilter = " AcCustomerID IN (" + string.Join(",", customersToFIlter.ToList().Select(i => QuoteSqlLiteral(i)))+ ")";

                        }
                    }
                }

                // The fragment goes to the procedure as a value, so a procedure that takes
                // @FilterCriteria receives ready-made SQL text.
                if (galsaRoReportFIlter.CustomersFilter != null)
                {
                    parameters.Add("@FilterCriteria", galsaRoReportFIlter.CustomersFilter);
                    parameters.Add("@IsFiltered", "Y");
                }
                else
                {
                    parameters.Add("@FilterCriteria", string.Empty);
                    parameters.Add("@IsFiltered", "N");
                }
            }
            else if (reportFilter.FilterCriteriaType == 2)
            {
                // For type 2, @FilterCriteria carries the document filter and the customer filter
                // moves to its own @CustomerFilter pair.
                if (!reportFilter.DocumentsSelected.IsNullOrEmpty() && reportFilter.DocumentsSelected.Count > 0)
                {
                    // The column name is DocumentType plus "MID", wrapped in brackets; for
                    // example, DocumentType "Abc" gives " [AbcMID] IN ('1','2')".
                    galsaRoReportFIlter.DocumentsFilter = $" {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")} IN ({string.Join(",", reportFilter.DocumentsSelected.Select(i => QuoteSqlLiteral(i.ID)))})";
                }
                else if (!reportFilter.DocumentFrom.IsNullOrEmpty() && !reportFilter.DocumentTo.IsNullOrEmpty())
                {
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        // Table and column come from DocumentType and cannot be bound as
                        // parameters, so they are inserted through QuoteSqlIdentifier, while the
                        // bounds stay as parameters.
                        var documentsToFIlter = await conn.QueryAsync<string>(
                            $"SELECT {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")} " +
                            $"FROM {QuoteSqlIdentifier(reportFilter.DocumentType)} " +
                            $"WHERE {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")} >= @DocumentFrom " +
                            $"AND {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")} <= @DocumentTo " +
                            $"ORDER BY {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")}",
                            new { DocumentFrom = reportFilter.DocumentFrom, DocumentTo = reportFilter.DocumentTo }
                        );

                        // Convert to list
                        if (documentsToFIlter != null)
                        {
                            galsaRoReportFIlter.DocumentsFilter = $" {QuoteSqlIdentifier(reportFilter.DocumentType + "MID")} IN ({string.Join(",", documentsToFIlter.ToList().Select(i => QuoteSqlLiteral(i)))})";
                        }
                    }
                }

                if (galsaRoReportFIlter.DocumentsFilter != null)
                {
                    parameters.Add("@FilterCriteria", galsaRoReportFIlter.DocumentsFilter);
                    parameters.Add("@IsFiltered", "Y");
                }
                else
                {
                    parameters.Add("@FilterCriteria", string.Empty);
                    parameters.Add("@IsFiltered", "N");
                }

                // Same customer logic as type 1, but reported under @CustomerFilter and
                // @CustomerIsFiltered so it does not collide with the document filter's keys.
                if (!reportFilter.CustomersSelected.IsNullOrEmpty() && reportFilter.CustomersSelected.Count > 0)
                {
                    galsaRoReportFIlter.CustomersFilter = " AcCustomerID IN (" + string.Join(",", reportFilter.CustomersSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
                }
                else if (!reportFilter.CustomerFrom.IsNullOrEmpty() && !reportFilter.CustomerTo.IsNullOrEmpty())
                {
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        var customersToFIlter = await conn.QueryAsync<string>(
                            "SELECT AcCustomerID FROM AcCustomer WHERE AcCustomerName >= @CustomerFrom AND AcCustomerName <= @CustomerTo ORDER BY AcCustomerName",
                            new { CustomerFrom = reportFilter.CustomerFrom, CustomerTo = reportFilter.CustomerTo }
                        );

                        // Convert to list
                        if (customersToFIlter != null)
                        {
                            galsaRoReportFIlter.CustomersFilter = " AcCustomerID IN (" + string.Join(",", customersToFIlter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";

                        }
                    }
                }

                if (galsaRoReportFIlter.CustomersFilter != null)
                {
                    parameters.Add("@CustomerFilter", galsaRoReportFIlter.CustomersFilter);
                    parameters.Add("@CustomerIsFiltered", "Y");
                }
                else
                {
                    parameters.Add("@CustomerFilter", string.Empty );
                    parameters.Add("@CustomerIsFiltered", "N");
                }
            }

            // EmailGroups Filter
            if (!reportFilter.EmailGroupsSelected.IsNullOrEmpty() && reportFilter.EmailGroupsSelected.Count > 0)
            {
                // The filters from here to the currency filter apply whatever FilterCriteriaType
                // is, each adding its own pair of keys.
                galsaRoReportFIlter.EmailGroupFilter = " AcEmailGroupCusStatementMID IN (" + string.Join(",", reportFilter.EmailGroupsSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.EmailGroupFrom.IsNullOrEmpty() && !reportFilter.EmailGroupTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Group IDs are found by description range in a view, ordered by description.
                    var emailGroupsToFIlter = await conn.QueryAsync<string>(
                        "SELECT AcEmailGroupCusStatementMID FROM Acvw_popAcEmailGroupCusStatementM WHERE AcEmailGroupCusStatementMDesc >= @EmailGroupFrom AND AcEmailGroupCusStatementMDesc <= @EmailGroupTo ORDER BY AcEmailGroupCusStatementMDesc",
                        new { EmailGroupFrom = reportFilter.EmailGroupFrom, EmailGroupTo = reportFilter.EmailGroupTo }
                    );

                    // Convert to list
                    if (emailGroupsToFIlter != null)
                    {
                        galsaRoReportFIlter.EmailGroupFilter = " AcEmailGroupCusStatementMID IN (" + string.Join(",", emailGroupsToFIlter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.EmailGroupFilter != null)
            {
                parameters.Add("@EmailGroupCusStatementMFilter", galsaRoReportFIlter.EmailGroupFilter);
                parameters.Add("@EmailGroupCusStatementMIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@EmailGroupCusStatementMFilter", string.Empty);
                parameters.Add("@EmailGroupCusStatementMIsFiltered", "N");
            }

            // WhatsappGroups Filter
            if (!reportFilter.WhatsappGroupsSelected.IsNullOrEmpty() && reportFilter.WhatsappGroupsSelected.Count > 0)
            {
                galsaRoReportFIlter.WhatsappGroupFilter = " AcCusStatementWhatsAppGroupMID IN (" + string.Join(",", reportFilter.WhatsappGroupsSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.WhatsappGroupFrom.IsNullOrEmpty() && !reportFilter.WhatsappGroupTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var whatsappGroupsoFIlter = await conn.QueryAsync<string>(
                        "SELECT AcCusStatementWhatsAppGroupMID FROM Acvw_popAcCusStatementWhatsAppGroupM WHERE AcCusStatementWhatsAppGroupMDesc >= @WhatsappGroupFrom AND AcCusStatementWhatsAppGroupMDesc <= @WhatsappGroupTo ORDER BY AcCusStatementWhatsAppGroupMDesc",
                        new { WhatsappGroupFrom = reportFilter.WhatsappGroupFrom, WhatsappGroupTo = reportFilter.WhatsappGroupTo }
                    );

                    // Convert to list
                    if (whatsappGroupsoFIlter != null)
                    {
                        galsaRoReportFIlter.WhatsappGroupFilter = " AcCusStatementWhatsAppGroupMID IN (" + string.Join(",", whatsappGroupsoFIlter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.WhatsappGroupFilter != null)
            {
                parameters.Add("@WhatsappGroupCusStatementMFilter", galsaRoReportFIlter.WhatsappGroupFilter);
                parameters.Add("@WhatsappGroupCusStatementMIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@WhatsappGroupCusStatementMFilter", string.Empty);
                parameters.Add("@WhatsappGroupCusStatementMIsFiltered", "N");
            }

            // AccessibleLocations Filter
            if (!reportFilter.AccessibleLocationsSelected.IsNullOrEmpty() && reportFilter.AccessibleLocationsSelected.Count > 0)
            {
                // Selected IDs are listed under AcEmailGroupCusStatementMID, and the range branch
                // below reads from the same view.
                galsaRoReportFIlter.AccessibleLocationFilter = " AcEmailGroupCusStatementMID IN (" + string.Join(",", reportFilter.AccessibleLocationsSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.AccessibleLocationFrom.IsNullOrEmpty() && !reportFilter.AccessibleLocationTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var accessibleLocationsToFIlter = await conn.QueryAsync<string>(
                        "SELECT AcEmailGroupCusStatementMID FROM Acvw_popAcEmailGroupCusStatementM WHERE AcEmailGroupCusStatementMDesc >= @AccessibleLocationFrom AND AcEmailGroupCusStatementMDesc <= @AccessibleLocationTo ORDER BY AcEmailGroupCusStatementMDesc",
                        new { AccessibleLocationFrom = reportFilter.AccessibleLocationFrom, AccessibleLocationTo = reportFilter.AccessibleLocationTo }
                    );

                    // Convert to list
                    if (accessibleLocationsToFIlter != null)
                    {
                        galsaRoReportFIlter.AccessibleLocationFilter = " AcEmailGroupCusStatementMID IN (" + string.Join(",", accessibleLocationsToFIlter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.AccessibleLocationFilter != null)
            {
                parameters.Add("@AccessibleLocationFilter", galsaRoReportFIlter.AccessibleLocationFilter);
                parameters.Add("@AccessibleLocationIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@AccessibleLocationFilter", string.Empty);
                parameters.Add("@AccessibleLocationIsFiltered", "N");
            }

            // Salesmans Filter
            if (!reportFilter.SalesmansSelected.IsNullOrEmpty() && reportFilter.SalesmansSelected.Count > 0)
            {
                galsaRoReportFIlter.SalesmanFilter = " AcSalesmanID IN (" + string.Join(",", reportFilter.SalesmansSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.SalesmanFrom.IsNullOrEmpty() && !reportFilter.SalesmanTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // This range query has no ORDER BY, but the order of IDs in an IN list does
                    // not change which rows match.
                    var salesmanToFIlter = await conn.QueryAsync<string>(
                        "SELECT AcSalesmanID FROM AcSalesman WHERE AcSalesmanName >= @SalesmanFrom AND AcSalesmanName <= @SalesmanTo",
                        new { SalesmanFrom = reportFilter.SalesmanFrom, SalesmanTo = reportFilter.SalesmanTo }
                    );

                    // Convert to list
                    if (salesmanToFIlter != null)
                    {
                        galsaRoReportFIlter.SalesmanFilter = " AcSalesmanID IN (" + string.Join(",", salesmanToFIlter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.SalesmanFilter != null)
            {
                parameters.Add("@SalesmanFilter", galsaRoReportFIlter.SalesmanFilter);
                parameters.Add("@SalesmanIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@SalesmanFilter", string.Empty);
                parameters.Add("@SalesmanIsFiltered", "N");
            }


           // Areas Filter
            if (!reportFilter.AreasSelected.IsNullOrEmpty() && reportFilter.AreasSelected.Count > 0)
            {
                galsaRoReportFIlter.AreaFilter = " AcAreaID IN (" + string.Join(",", reportFilter.AreasSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.AreaFrom.IsNullOrEmpty() && !reportFilter.AreaTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var areasToFilter = await conn.QueryAsync<string>(
                        "SELECT AcAreaID FROM AcArea WHERE AcAreaDesc >= @AreaFrom AND AcAreaDesc <= @AreaTo",
                        new { AreaFrom = reportFilter.AreaFrom, AreaTo = reportFilter.AreaTo }
                    );

                    // Convert to list
                    if (areasToFilter != null)
                    {
                        galsaRoReportFIlter.AreaFilter = " AcAreaID IN (" + string.Join(",", areasToFilter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.AreaFilter != null)
            {
                parameters.Add("@AreaFilter", galsaRoReportFIlter.AreaFilter);
                parameters.Add("@AreaIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@AreaFilter", string.Empty );
                parameters.Add("@AreaIsFiltered", "N");
            }

            // Account Types Filter
            if (!reportFilter.AccountTypesSelected.IsNullOrEmpty() && reportFilter.AccountTypesSelected.Count > 0)
            {
                galsaRoReportFIlter.AccountFilter = " AccountNo IN (" + string.Join(",", reportFilter.AccountTypesSelected.Select(i => QuoteSqlLiteral(i.ID))) + ")";
            }
            else if (!reportFilter.AccountTypeFrom.IsNullOrEmpty() && !reportFilter.AccountTypeTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Only leaf accounts of the requested company and special type within the
                    // AccountNo range are taken.
                    var accountsToFilter = await conn.QueryAsync<string>(
                        "SELECT AccountNo FROM Acvw_popAcAccountChart WHERE AccountNo >= @AccountTypeFrom AND AccountNo <= @AccountTypeTo AND AcCompanyID = @AcCompanyID AND IsLeafNode=@IsLeafNode AND AcAccountSpecialTypeID=@AccountSpecialTypeID ORDER BY DisplaySeq, NodeOrderNo, AccountNo",
                        new { AccountTypeFrom = reportFilter.AccountTypeFrom, AccountTypeTo = reportFilter.AccountTypeTo, IsLeafNode = "Y", AcCompanyID = reportFilter.AcCompanyID, AccountSpecialTypeID = reportFilter.AccountTypeID }
                    );

                    // Convert to list
                    if (accountsToFilter != null)
                    {
                        galsaRoReportFIlter.AccountFilter = " AccountNo IN (" + string.Join(",", accountsToFilter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.AccountFilter != null)
            {
                parameters.Add("@AccountFilter", galsaRoReportFIlter.AccountFilter);
                parameters.Add("@AccountIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@AccountFilter", string.Empty);
                parameters.Add("@AccountIsFiltered", "N");
            }

            // Currencies Filter
            if (!reportFilter.CurrenciesSelected.IsNullOrEmpty() && reportFilter.CurrenciesSelected.Count > 0)
            {
                // Selected currencies contribute their CurrencyID property, not ID as the other
                // dimensions do.
                galsaRoReportFIlter.CurrencyFilter = " AcCurrencyID IN (" + string.Join(",", reportFilter.CurrenciesSelected.Select(i => QuoteSqlLiteral(i.CurrencyID))) + ")";
            }
            else if (!reportFilter.CurrencyFrom.IsNullOrEmpty() && !reportFilter.CurrencyTo.IsNullOrEmpty())
            {
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var currenciesToFilter = await conn.QueryAsync<string>(
                        "SELECT AcCurrencyID FROM AcCurrency WHERE AcCurrencyDesc >= @CurrencyFrom AND AcCurrencyDesc <= @CurrencyTo",
                        new { CurrencyFrom = reportFilter.CurrencyFrom, CurrencyTo = reportFilter.CurrencyTo }
                    );

                    // Convert to list
                    if (currenciesToFilter != null)
                    {
                        galsaRoReportFIlter.CurrencyFilter = " AcCurrencyID IN (" + string.Join(",", currenciesToFilter.ToList().Select(i => QuoteSqlLiteral(i))) + ")";
                    }
                }
            }

            if (galsaRoReportFIlter.CurrencyFilter != null)
            {
                parameters.Add("@CurrencyFilter", galsaRoReportFIlter.CurrencyFilter);
                parameters.Add("@CurrencyIsFiltered", "Y");
            }
            else
            {
                parameters.Add("@CurrencyFilter", string.Empty);
                parameters.Add("@CurrencyIsFiltered", "N");
            }


            //Filter for extra option type
            //CusAging, CusTran, StockOnHand, CreditNote, MultiEmail, etc...
            //Bool conversion from Boolean to "Y/N"

            if(reportFilter.ShowAllowPrintOnly != null) parameters.Add("@IsShowAllowPrintOnly", reportFilter.ShowAllowPrintOnly.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.TermOption != null) parameters.Add("@TermOption", reportFilter.TermOption);

            if (reportFilter.ReportType != null) parameters.Add("@ReportTypeOption", reportFilter.ReportType);

            if (reportFilter.StatementType != null) parameters.Add("@StatementOption", reportFilter.StatementType);
            
            // Dates and other values are passed with their own types; SqlParameter infers the SQL
            // type from the value.
            if (reportFilter.AtDate != null) parameters.Add("@AsAtDate", reportFilter.AtDate);

            if (reportFilter.StartDate != null) parameters.Add("@DateFrom", reportFilter.StartDate);

            if (reportFilter.EndDate != null) parameters.Add("@DateTo",reportFilter.EndDate);
            
            if (reportFilter.AcCompanyID != null) parameters.Add("@AcCompanyID", reportFilter.AcCompanyID);

            if (reportFilter.AgedwithTerm != null) parameters.Add("@IsAgedWithTerm", reportFilter.AgedwithTerm.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.WithPDC != null) parameters.Add("@WithPDC", reportFilter.WithPDC.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.SUMwithPDCAmount != null) parameters.Add("@WithPDCAmount", reportFilter.SUMwithPDCAmount.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.SuppressZero != null) parameters.Add("@IsSuppressZero", reportFilter.SuppressZero.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.ShowDetails != null) parameters.Add("@IsShowDetail", reportFilter.ShowDetails.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.EnabledExtraDocumentInfo != null) parameters.Add("@IsEnabledDocumentInfo", reportFilter.EnabledExtraDocumentInfo.GetValueOrDefault() ? "Y" : "N");

            if (reportFilter.AgingOption != null) parameters.Add("@AgingOption", reportFilter.AgingOption);

            if (reportFilter.AgingType != null) parameters.Add("@AgingType", reportFilter.AgingType);
            
            // AgingColumn1 to AgingColumn11 map to @AgeDay01 to @AgeDay11, each added only when
            // set.
            if (reportFilter.AgingColumn1 != null) parameters.Add("@AgeDay01", reportFilter.AgingColumn1);

            if (reportFilter.AgingColumn2 != null) parameters.Add("@AgeDay02", reportFilter.AgingColumn2);

            if (reportFilter.AgingColumn3 != null) parameters.Add("@AgeDay03", reportFilter.AgingColumn3);

            if (reportFilter.AgingColumn4 != null) parameters.Add("@AgeDay04", reportFilter.AgingColumn4);

            if (reportFilter.AgingColumn5 != null) parameters.Add("@AgeDay05", reportFilter.AgingColumn5);

            if (reportFilter.AgingColumn6 != null) parameters.Add("@AgeDay06", reportFilter.AgingColumn6);

            if (reportFilter.AgingColumn7 != null) parameters.Add("@AgeDay07", reportFilter.AgingColumn7);

            if (reportFilter.AgingColumn8 != null) parameters.Add("@AgeDay08", reportFilter.AgingColumn8);

            if (reportFilter.AgingColumn9 != null) parameters.Add("@AgeDay09", reportFilter.AgingColumn9);

            if (reportFilter.AgingColumn10 != null) parameters.Add("@AgeDay10", reportFilter.AgingColumn10);

            if (reportFilter.AgingColumn11 != null) parameters.Add("@AgeDay11", reportFilter.AgingColumn11);

            if (reportFilter.GroupingOption != null) parameters.Add("@GroupingOption", reportFilter.GroupingOption);

            // Every procedure's arguments are later drawn from this one dictionary.
            return parameters;

        }

        /// <summary>
        /// connectionString must be the stored base64 form; it is decoded here, so callers pass
        /// GalsaroConStr unchanged. Any exception returns null, and Handle then skips that data
        /// source.
        /// </summary>
        public async Task<DataTable> ExecuteStoredProcedure(string connectionString, string procedureName, Dictionary<string, object> parameters)
        {
            try
            {                
                // Each call opens its own connection, decoding the stored string first.
                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(connectionString)))
                using (SqlCommand cmd = new SqlCommand(procedureName, conn) { CommandType = CommandType.StoredProcedure })
                {
                    // Timeout is in seconds, so a procedure may run up to two minutes before
                    // SqlCommand gives up and the catch returns null.
                    cmd.CommandTimeout = 120;

                    foreach (var param in parameters)
                    {
                        // A null value becomes DBNull so SQL NULL is sent; a parameter left with a
                        // null Value would not be sent at all.
                        cmd.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                    }

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        DataTable table = new DataTable();
                        // Fill opens and closes the connection itself and loads the procedure's
                        // first result set into the table.
                        adapter.Fill(table);
                        return table;
                    }
                }                
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<Dictionary<string, object>> OnlyGetUsedParametersForStoredProcedure(string storeProdExecQuery, Dictionary<string, object> suppliedParameters)
        {
            Dictionary<string, object> usedParams = new Dictionary<string, object>();

            // Matches "@" plus word characters, with an optional "#word" suffix; for example
            // "@AgeDay01#x" is matched as one token.
            var matches = System.Text.RegularExpressions.Regex.Matches(storeProdExecQuery, @"@[\w]+(?:#[\w]+)?");

            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                string raw = match.Value;
                // The "#" suffix is stripped, so "@AgeDay01#x" is looked up as "@AgeDay01".
                string cleanName = raw.Contains('#') ? raw.Substring(0, raw.IndexOf('#')) : raw;

                // The exact lookup uses the dictionary's default comparer, so it is
                // case-sensitive.
                if (suppliedParameters.TryGetValue(cleanName, out var value))
                {
                    usedParams[cleanName] = value;
                }
                else
                {
                    // Fallback: partial match for keys like "@FilterCriteria07"
                    var matchKey = suppliedParameters.Keys.FirstOrDefault(k => cleanName.StartsWith(k, StringComparison.OrdinalIgnoreCase));
                    if (matchKey != null)
                    {
                        // The value is stored under the supplied key, not the token, so the
                        // procedure receives "@FilterCriteria" rather than "@FilterCriteria07".
                        usedParams[matchKey] = suppliedParameters[matchKey];
                    }
                }
            }

            // All the work is synchronous; Task.FromResult only wraps the dictionary to fit the
            // awaited call.
            return await Task.FromResult(usedParams);
        }

        /// <summary>
        /// Narrows which AcReportQuery rows are used for one report object ID; every other ID gets
        /// an empty string and so keeps all its data sources.
        /// </summary>
        private async Task<string> GetSpecialCaseCondtionForReport(string objectID, ReportFilter reportFilter)
        {
            string specialConditionSQL = string.Empty;

            if ("ims71780CusAgingListing" == objectID)
            {
                // A null ShowDetails counts as false here, which selects MasterData.
                if (reportFilter.ShowDetails.GetValueOrDefault())
                {
                    specialConditionSQL = " AND DataSourceName = 'MasterData_2'";
                }
                else
                {
                    specialConditionSQL = " AND DataSourceName = 'MasterData'";
                }
            }

            return specialConditionSQL;
        }

        /// <summary>
        /// Renders a value as a single-quoted SQL literal, doubling embedded quotes; "O'Neil"
        /// becomes 'O''Neil'. Convert.ToString returns an empty string for null, so null gives ''.
        /// </summary>
        private static string QuoteSqlLiteral(object value)
        {
            return "'" + Convert.ToString(value)?.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Wraps a name in square brackets, doubling any "]"; "a]b" becomes "[a]]b]", and null
        /// becomes "[]".
        /// </summary>
        private static string QuoteSqlIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Target type for XmlSerializer; it needs a public parameterless constructor and a public
        /// read-write property. XmlSerializer reads a byte[] property from base64 text in the XML.
        /// </summary>
        public class SerializeStiReportFormat
        {
            private byte[] FReportFormat;

            public byte[] ReportFormat
            {
                get { return this.FReportFormat; }
                set { this.FReportFormat = value; }
            }
        }
    }
}
