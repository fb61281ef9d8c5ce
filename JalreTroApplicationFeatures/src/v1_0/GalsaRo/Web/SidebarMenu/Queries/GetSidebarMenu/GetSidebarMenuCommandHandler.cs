/*
 * Builds the sidebar menu from a tenant database. The configuration row found by tenant and
 * configuration ID supplies a Base64-encoded connection string, which is decoded and set on the
 * shared DapperHelper. The query call takes no connection string of its own, so
 * SetConnectionString has to run first. An unknown configuration returns BadRequest before any
 * tenant query runs.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Dapper;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcModuleObjects;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.SidebarMenu.Queries.GetSidebarMenu;

public class GetSidebarMenuCommandHandler : IRequestHandler<GetSidebarMenuCommand, Envelope<GetSidebarMenuResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetSidebarMenuCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetSidebarMenuResponse>> Handle(GetSidebarMenuCommand request, CancellationToken cancellationToken)
    {
        var response = new GetSidebarMenuResponse
        {
            moduleList = new List<AcModule>()
        };

        // Query AcGalsaroConfigurations
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations
            .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.galsaroConfigurationsID.ToUpper())
            .FirstOrDefaultAsync(cancellationToken);

        if (galsaroConfig == null) // No configuration found
        {
            return Envelope<GetSidebarMenuResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
        }

        var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

        string sql = "";

        // A row is kept if it is top level (ParentID '0'), a label (AcObjectID 'ModuleLabel') or
        // has a non-empty Url. A NULL Url fails url != '', so such rows need one of the other two
        // conditions. Sorting by header DisplaySeq, then ParentID and NodeOrderNo, keeps each
        // header's rows together.
        sql = " SELECT ParentID, h.AcModuleHID, AcModuleHDesc, AcModuleDID, AcMOduleDDesc, AcObjectID, Url, Icon " + 
                " FROM AcModuleH h " +
                " INNER JOIN AcModuleD d on d.AcModuleHID = h.AcModuleHID " +
                " WHERE (parentid = '0' OR AcObjectID = 'ModuleLabel' OR url != '') " +
                " ORDER BY h.DisplaySeq, d.ParentID, d.NodeOrderNo ";

        _dapperHelper.SetConnectionString(galsaroConStr);

        // The SQL has no parameters, so none are passed.
        var queryResult = await _dapperHelper.QueryAsync<AcModule>(sql, null);

        var moduleList = queryResult.ToList();

        if (queryResult != null) // Record found
        {
            response.moduleList = moduleList;
        }

        // Ok is returned even for an empty menu.
        return Envelope<GetSidebarMenuResponse>.Result.Ok(response);
    }

    /// <summary>
    /// True only for a non-null dictionary holding at least one entry.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
