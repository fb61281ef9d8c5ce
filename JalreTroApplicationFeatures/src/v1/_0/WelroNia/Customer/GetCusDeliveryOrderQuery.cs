/*
 * Returns one delivery order, header and detail rows, for the resolved WelroNia connection. After
 * the setup check the handler requires a resolved connection and loads all users. It then finds
 * the header by both connection ID and document ID through the EF context, loads the detail rows
 * by document ID, and maps everything with CusDeliveryOrderERP.MapFromEntity. Because real detail
 * rows are passed, IsTotalItemMatch here compares the header's TotalItem with the stored rows.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using static Dapper.SqlMapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;
public class GetCusDeliveryOrderHandler : IRequestHandler<GetCusDeliveryOrderQuery, Envelope<GetCusDeliveryOrderResponse>>
{
    #region Constructor (1)

    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;

    public GetCusDeliveryOrderHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
    }

    #endregion Constructor (1)

    #region Methods (1)

    // Public Methods (1) 

    public async Task<Envelope<GetCusDeliveryOrderResponse>> Handle(GetCusDeliveryOrderQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper _objectHelper = new ObjectHelper();

        try
        {
            CheckWelroNiaSetupResponse currentCheckWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(
                new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID,
                }
            );

            // Incomplete setup returns Ok with a blank CusDeliveryOrderERP, whose name fields are
            // "-" and whose detail list is empty.
            if (!currentCheckWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetCusDeliveryOrderResponse>.Result.Ok(new GetCusDeliveryOrderResponse
                {
                    CheckWelroNiaSetup = currentCheckWelroNiaSetupResponse,
                    CusDeliveryOrder = new CusDeliveryOrderERP(),
                });
            }

            // Unlike the list query, a resolved connection is required even when
            // request.ConnectionID is empty.
            if (currentCheckWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetCusDeliveryOrderResponse>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)
                );
            }

            var dbUserList = await _dbContext.Users.ToListAsync();

            // Matching on the connection as well means a document stored under another connection
            // is reported as not found.
            var dbCusDeliveryOrderM = await _dbContext.AcWelroNiaCusDeliveryOrderM.Where(c =>
                                                                    c.AcWelroNiaConnectionID == currentCheckWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID &&
                                                                    c.AcWelroNiaCusDeliveryOrderMID == request.DocumentMID).FirstOrDefaultAsync();

            if (dbCusDeliveryOrderM == null)
            {
                return Envelope<GetCusDeliveryOrderResponse>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DeliveryOrder)
                );
            }

            // Details are filtered by document ID alone and loaded only after the header check
            // succeeds. No OrderBy is applied, so rows come in the order the database returns
            // them.
            var dbCusDeliveryOrderDList = await _dbContext.AcWelroNiaCusDeliveryOrderD.Where(c => c.AcWelroNiaCusDeliveryOrderMID == request.DocumentMID).ToListAsync();

            var processCusDeliveryOrder = CusDeliveryOrderERP.MapFromEntity(dbCusDeliveryOrderM, dbCusDeliveryOrderDList, dbUserList);

            GetCusDeliveryOrderResponse response = new GetCusDeliveryOrderResponse { 
                CheckWelroNiaSetup = currentCheckWelroNiaSetupResponse,
                CusDeliveryOrder = processCusDeliveryOrder
            };

            return Envelope<GetCusDeliveryOrderResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception becomes a ServerError carrying only its message, and nothing is
            // logged.
            return Envelope<GetCusDeliveryOrderResponse>.Result.ServerError(ex.Message);
        }
    }

    #endregion Methods (1)
}

public class GetCusDeliveryOrderQuery : IRequest<Envelope<GetCusDeliveryOrderResponse>>
{
    public string ConnectionID { get; set; }
    public string DocumentMID { get; set; }
}

public class GetCusDeliveryOrderResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public CusDeliveryOrderERP CusDeliveryOrder { get; set; }
}
