/*
 * Lists every customer group in a tenant's SQL Server database as ID and description pairs. The
 * handler finds the tenant's configuration through the application DbContext and stops with
 * BadRequest when none matches. It then reads the group view over a connection built from the
 * stored connection string, passed through DecodeFromBase64.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers;
using Dapper;
using Microsoft.Extensions.Options;
using MediatR;
using System.ComponentModel;
using Microsoft.Data.SqlClient;
using System.Data;

using Microsoft.Extensions.Primitives;
using FluentValidation;
using JalreTro.Application.Common.Enums;


using JalreTro.Application.Common.Helpers.GalsaRo;
using System.Data;
using System.Text.Json;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerGroups
{
    public class GetCustomerGroupsQuery : IRequest<Envelope<GetCustomerGroupsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }

    public class GetCustomerGroupsQueryHandler : IRequestHandler<GetCustomerGroupsQuery, Envelope<GetCustomerGroupsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerGroupsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public async Task<Envelope<GetCustomerGroupsResponse>> Handle(GetCustomerGroupsQuery request, CancellationToken cancellationToken)
        {
            // The list starts empty and is replaced by the query rows.
            GetCustomerGroupsResponse response = new();
            response.cusGroupList = new List<ItemInfo>();

            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);
            // A missing configuration is checked here, before the connection line, and returns a
            // fixed message instead of an exception.
            if (galsaroConfig == null) return Envelope<GetCustomerGroupsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);

            using var conn = new SqlConnection(galsaroConfig.GalsaroConStr.DecodeFromBase64());

            // Columns are aliased to ID and Description so Dapper maps them onto ItemInfo by name.
            // There is no try/catch, so a connection or SQL error propagates to the caller.
            var queryResult = await conn.QueryAsync<ItemInfo>("SELECT AcCusGroupID AS ID, AcCusGroupDesc AS Description FROM Acvw_popAcCusGroup;");
            if (queryResult != null)
            {
                response.cusGroupList = queryResult.ToList();
            }

            return Envelope<GetCustomerGroupsResponse>.Result.Ok(response);
        }
    }

    /// <summary>
    /// cusGroupList holds one ItemInfo per row of the group view.
    /// </summary>
    public class GetCustomerGroupsResponse
    {
        public List<ItemInfo>? cusGroupList { get; set; }
    }

}
