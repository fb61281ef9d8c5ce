/*
 * Brings the shared database schema up to date, then records and reports whether the database and
 * application versions match. Four guarded SQL batches run on one connection inside one
 * transaction, and each checks the catalog first, so running the handler again repeats nothing
 * already done. A failure there is logged and rolls the batches back, but the handler carries on
 * to TellaNexUpdateService, which it builds from its own configuration, context and log service.
 * The first AcSystemTellaNex row is marked as up to date and is cleared again when the version
 * check reports anything but a match. The check's three strings fill the response.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.AppResources;
using Microsoft.Extensions.Http;
using System.Runtime.CompilerServices;
using FluentFTP;
using Dapper;
using JalreTro.Application.Common.Models;
using Newtonsoft.Json;
using System.Linq;
using JalreTro.Application.Common.Contracts.Infrastructure;
using System.Net.Http;
using System.Web;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using System.Transactions;

using System.Data;

using JalreTro.Application.Common.Contracts.Application;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckVersion
{
    public class CheckVersionCommand : IRequest<Envelope<CheckVersionResponse>>
    {
        public class CheckVersionCommandHandler : IRequestHandler<CheckVersionCommand, Envelope<CheckVersionResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IConfiguration _configuration;
            private readonly ExceptionLogService _exceptionLogService;

            public CheckVersionCommandHandler(
                IApplicationDbContext dbContext,
                IConfiguration configuration,
                ExceptionLogService exceptionLogService)
            {
                _dbContext = dbContext;
                _configuration = configuration;
                _exceptionLogService = exceptionLogService;
            }

            public async Task<Envelope<CheckVersionResponse>> Handle(CheckVersionCommand request, CancellationToken cancellationToken)
            {
                StringBuilder UpdateSQLScript = new StringBuilder();

                // Adds IsSandbox as nullable first, so existing rows need no value when the column
                // appears.
                UpdateSQLScript.AppendLine("IF NOT EXISTS (SELECT 1 FROM sys.columns c INNER JOIN sys.tables t ON c.object_id = t.object_id WHERE t.name = 'AcSystemTellaNex' AND c.name = 'IsSandbox')");
                UpdateSQLScript.AppendLine("BEGIN");
                UpdateSQLScript.AppendLine("Alter Table AcSystemTellaNex");
                UpdateSQLScript.AppendLine("Add IsSandbox BIT NULL");
                UpdateSQLScript.AppendLine("END");

                StringBuilder UpdateSQLScript_2 = new StringBuilder();
                // Must run after the batch above. It fills every null IsSandbox with 0 before
                // making the column NOT NULL, because the ALTER fails while any null remains. It
                // runs on every call, and once no nulls are left the UPDATE touches no rows.
                UpdateSQLScript_2.AppendLine("IF EXISTS (SELECT 1 FROM sys.columns c INNER JOIN sys.tables t ON c.object_id = t.object_id WHERE t.name = 'AcSystemTellaNex' AND c.name = 'IsSandbox')");
                UpdateSQLScript_2.AppendLine("BEGIN");
                UpdateSQLScript_2.AppendLine("UPDATE AcSystemTellaNex");
                UpdateSQLScript_2.AppendLine("SET IsSandbox = 0");
                UpdateSQLScript_2.AppendLine("WHERE IsSandbox IS NULL");
                UpdateSQLScript_2.AppendLine("Alter Table AcSystemTellaNex");
                UpdateSQLScript_2.AppendLine("Alter Column IsSandbox BIT NOT NULL");
                UpdateSQLScript_2.AppendLine("END");

                StringBuilder UpdateSQLScript_3 = new StringBuilder();
                // Creates the SysExceptionErrorLogs table only when no user table of that name
                // exists.
                UpdateSQLScript_3.AppendLine("IF NOT EXISTS (select * from dbo.sysobjects where id = object_id(N'[SysExceptionErrorLogs]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)");
                UpdateSQLScript_3.AppendLine("BEGIN");
                UpdateSQLScript_3.AppendLine("SET ANSI_NULLS ON");
                UpdateSQLScript_3.AppendLine("SET QUOTED_IDENTIFIER ON");
                UpdateSQLScript_3.AppendLine("CREATE TABLE [dbo].[SysExceptionErrorLogs](");
                UpdateSQLScript_3.AppendLine("[ID] [uniqueidentifier] NOT NULL,");
                UpdateSQLScript_3.AppendLine("[FunctionName] [nvarchar](200) NULL,");
                UpdateSQLScript_3.AppendLine("[ActionType] [nvarchar](200) NULL,");
                UpdateSQLScript_3.AppendLine("[RequestBody] [nvarchar](max) NULL,");
                UpdateSQLScript_3.AppendLine("[ErrorMessage] [nvarchar](max) NULL,");
                UpdateSQLScript_3.AppendLine("[CreatedBy] [nvarchar](50) NULL,");
                UpdateSQLScript_3.AppendLine("[CreatedOn] [datetime2](7) NOT NULL,");
                UpdateSQLScript_3.AppendLine("[ModifiedBy] [nvarchar](50) NULL,");
                UpdateSQLScript_3.AppendLine("[ModifiedOn] [datetime2](7) NULL,");
                UpdateSQLScript_3.AppendLine("[DeletedBy] [nvarchar](50) NULL,");
                UpdateSQLScript_3.AppendLine("[DeletedOn] [datetime2](7) NULL,");
                UpdateSQLScript_3.AppendLine("[ConcurrencyStamp] [nvarchar](50) NULL,");
                UpdateSQLScript_3.AppendLine("CONSTRAINT [PK_SysExceptionErrorLogs] PRIMARY KEY CLUSTERED");
                UpdateSQLScript_3.AppendLine("([ID] ASC)");
                UpdateSQLScript_3.AppendLine("WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY])");
                UpdateSQLScript_3.AppendLine("ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
                UpdateSQLScript_3.AppendLine("END");

                StringBuilder UpdateSQLScript_4 = new StringBuilder();
                // Adds the nullable DatabaseName column that GetAccessTokenQuery reports when a
                // configured database cannot be opened.
                UpdateSQLScript_4.AppendLine("IF NOT EXISTS (SELECT 1 FROM sys.columns c INNER JOIN sys.tables t ON c.object_id = t.object_id WHERE t.name = 'AcGalsaroConfigurations' AND c.name = 'DatabaseName')");
                UpdateSQLScript_4.AppendLine("BEGIN");
                UpdateSQLScript_4.AppendLine("ALTER TABLE AcGalsaroConfigurations ADD DatabaseName NVARCHAR(150) NULL");
                UpdateSQLScript_4.AppendLine("END");

                // A missing entry gives null, and opening the connection then throws inside the
                // try, where it is logged like any other failure.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits
                    // below. The one-minute scope timeout covers all four batches together, while
                    // each command is allowed 600 seconds.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(1)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection connection = new SqlConnection(connectionString))
                        {
                            // The connection is opened inside the scope, so it enlists in the
                            // scope's transaction and every batch commits or rolls back together.
                            connection.Open();

                            using (SqlCommand command = new SqlCommand(UpdateSQLScript.ToString(), connection))
                            {
                                command.CommandTimeout = 600;
                                await command.ExecuteNonQueryAsync();
                            }

                            using (SqlCommand command = new SqlCommand(UpdateSQLScript_2.ToString(), connection))
                            {
                                command.CommandTimeout = 600;
                                await command.ExecuteNonQueryAsync();
                            }

                            using (SqlCommand command = new SqlCommand(UpdateSQLScript_3.ToString(), connection))
                            {
                                command.CommandTimeout = 600;
                                await command.ExecuteNonQueryAsync();
                            }

                            using (SqlCommand command = new SqlCommand(UpdateSQLScript_4.ToString(), connection))
                            {
                                command.CommandTimeout = 600;
                                await command.ExecuteNonQueryAsync();
                            }

                            connection.Close();
                            // Complete only marks the transaction for commit, which happens when
                            // the scope is disposed. An exception before this line leaves it
                            // unmarked, so disposal rolls back every batch already run.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the handler goes on to the version check below, so
                    // the schema may be left unchanged.
                    await _exceptionLogService.LogExceptionError(nameof(CheckVersion), "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                }

                // The service shares this handler's DbContext, so its work and the saves below go
                // through the same context.
                TellaNexUpdateService _tellaNexUpdateService = new TellaNexUpdateService(_configuration, _dbContext, _exceptionLogService);

                await _tellaNexUpdateService.InitSystemTablesAndData(null);

                // Query filters are ignored, so this finds the first row even where a filter would
                // hide it. With no row, nothing is marked.
                var record = await _dbContext.AcSystemTellaNex.IgnoreQueryFilters().FirstOrDefaultAsync(cancellationToken);

                if (record != null)
                {
                    record.IsUpdatedLatestVersion = true;

                    _dbContext.AcSystemTellaNex.Update(record);
                    await _dbContext.SaveChangesAsync(cancellationToken);
                }

                CheckVersionResponse _response = new CheckVersionResponse();

                // The version check runs only when a row with SystemDesc "TellaNex" exists.
                // Otherwise the response keeps its null fields.
                var curDBVersion = await _dbContext.AcSystemTellaNex.IgnoreQueryFilters().Where(x => x.SystemDesc == "TellaNex").FirstOrDefaultAsync(cancellationToken);

                if (curDBVersion != null)
                {
                    // Element 0 is compared with the VersionStatus names, and elements 1 and 2 go
                    // to the response as the database and application versions.
                    string[] _result = await _tellaNexUpdateService.VersionChecking();

                    if (_result[0] != VersionStatus.DatabaseAndApplicationMatch.ToString())
                    {
                        // Unlike the two lookups above, this one applies the query filters. When
                        // it finds a row, the flag is cleared on record, the row loaded earlier,
                        // which undoes the true saved above.
                        var systemSetting = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync(cancellationToken);

                        if (systemSetting != null)
                        {
                            record.IsUpdatedLatestVersion = false;

                            _dbContext.AcSystemTellaNex.Update(record);
                            await _dbContext.SaveChangesAsync(cancellationToken);
                        }
                    }

                    _response.versionStatus = _result[0];
                    _response.currentDbVersion = _result[1];
                    _response.currentAppVersion = _result[2];
                }

                return Envelope<CheckVersionResponse>.Result.Ok(_response);
            }
        }
    }
}
