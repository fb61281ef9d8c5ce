/*
 * Reports the newest update and upgrade versions found on an FTP server. Handle connects one
 * FtpClient, passes it to two readers of folder listings in turn, and disconnects it in a finally
 * block whether or not they succeed. Update versions come from build folders under the one major
 * version matched exactly, and upgrade versions come from build folders under any greater major
 * version. A failure in connecting or in parsing a folder name is logged, and the handler still
 * answers Ok, with any field it did not reach left null.
 */
using System;
using System.Collections.Generic;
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
using System.Net;
using Dapper;
using JalreTro.Application.Common.Models;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure;
using System.Net.Http;
using System.Web;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using System.Transactions;


using JalreTro.Application.Common.Contracts.Application;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckUpdate
{
    public class CheckUpdateCommand : IRequest<Envelope<CheckUpdateResponse>>
    {
        public class CheckUpdateCommandHandler : IRequestHandler<CheckUpdateCommand, Envelope<CheckUpdateResponse>>
        {
            private readonly ExceptionLogService _exceptionLogService;
            
            public CheckUpdateCommandHandler(IApplicationDbContext dbContext, IConfiguration configuration,
                                             ExceptionLogService exceptionLogService)
            {
                _exceptionLogService = exceptionLogService;
            }

            public async Task<Envelope<CheckUpdateResponse>> Handle(CheckUpdateCommand request, CancellationToken cancellationToken)
            {
                CheckUpdateResponse _response = new CheckUpdateResponse();

                var client = new FtpClient("ftp.updates.example");
                client.Credentials = new System.Net.NetworkCredential("FTP_USERNAME", "FTP_PASSWORD");
                
                try
                {
                    client.Connect();

                    // Order matters only on failure: if the update reader throws, the upgrade
                    // reader never runs and both fields stay null.
                    _response.latestUpdateVersion   = RetrieveLatestUpdateVersion(client);
                    _response.latestUpgradeVersion  = RetrieveLatestUpgradeVersion(client);
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError(nameof(CheckUpdate), "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                }
                finally
                {
                    client.Disconnect();
                }

                return Envelope<CheckUpdateResponse>.Result.Ok(_response);
            }

            /// <summary>
            /// Returns the newest build of the exact major version 2025.4 as text such as "2025.4
            /// Build 0007", or an empty string when no folder matches or no build above 1 is found.
            /// </summary>
            private string RetrieveLatestUpdateVersion(FtpClient client)
            {
                var items = client.GetListing("/TellaNex");

                foreach (var item in items)
                {
                    // Folder names are split on '-' and the second part is parsed as a decimal, so
                    // "TellaNex-2025.4" gives 2025.4. A name with no '-' or a non-numeric part
                    // throws, and Handle logs it.
                    decimal majorVersion = Convert.ToDecimal(item.Name.Split('-')[1]);

                    if (majorVersion == Convert.ToDecimal("2025.4"))
                    {
                        int readNumber      = Convert.ToInt32("0001");
                        int latestBuildNumber = 0;

                        var subItems = client.GetListing(item.FullName);

                        foreach (var subItem in subItems)
                        {
                            var subFullName = subItem.FullName;

                            // A sub-item path like ".../TellaNex-2025.4/Build 0007" gives
                            // "2025.4/Build 0007", then "Build 0007", then 7. The last listed
                            // sub-item wins, so the result follows the listing order.
                            latestBuildNumber = Convert.ToInt32(subFullName.Split('-')[1].Split('/')[1].Replace("Build ", string.Empty));
                        }

                        // readNumber is 1, so a folder whose last listed build is 0001, or which
                        // has no builds at all (leaving 0), is passed over and the search goes on
                        // to the next folder.
                        if (latestBuildNumber > readNumber)
                        {
                            // D4 pads the build back to four digits, so 7 becomes "0007".
                            return majorVersion.ToString() + " Build " + latestBuildNumber.ToString("D4");
                        }
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// Collects every build folder under each major version above 2025.4 and returns the
            /// one listed last, such as "2026.1 Build 0003". It returns an empty string when there
            /// is none.
            /// </summary>
            private string RetrieveLatestUpgradeVersion(FtpClient client)
            {
                var items       = client.GetListing("/VersionUpgrade/TellaNex");
                var latestList  = new List<string>();

                foreach (var item in items)
                {
                    decimal majorVersion = Convert.ToDecimal(item.Name.Split('-')[1]);

                    if (majorVersion > Convert.ToDecimal("2025.4"))
                    {
                        var subItems = client.GetListing(item.FullName);

                        foreach (var subItem in subItems)
                        {
                            var subFullName     = subItem.FullName;
                            // From ".../TellaNex-2026.1/Build 0003" the second '-' part is
                            // "2026.1/Build 0003", and its second '/' part is "Build 0003".
                            var splitDetail     = subFullName.Split('-')[1].Split('/')[1];

                            latestList.Add(majorVersion.ToString() + " " + splitDetail);
                        }
                    }
                }

                // Counts through the list and returns the entry whose position equals the count,
                // which is the last one added, so listing order decides the result rather than
                // version value.
                int readNumber  = 0;

                foreach (var list in latestList)
                {
                    readNumber = readNumber + 1;

                    if (latestList.Count == readNumber)
                    {
                        return list;
                    }
                }
                
                return string.Empty;
            }
        }
    }
}
