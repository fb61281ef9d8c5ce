/*
 * Assigns a batch of stock-take documents to one user and reports a result for each document.
 * Handle first checks the connection's sync setup and resolves the assignee once. It then walks
 * the requested IDs and skips each document that is missing, processing or completed, already
 * assigned while the caller lacks the reassign permission, or whose assignee is unknown. Documents
 * that pass are changed in memory, saved together in one transaction, then audited one by one.
 * Once the setup check passes, the returned list holds one entry per requested ID, in request
 * order.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;
using AppResources = JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Input for assigning stock-take masters. The assignee comes from AssignedTo only when
    /// IsAssignOthers is true; otherwise the calling user becomes the assignee.
    /// </summary>
    public class AssignStockTakeMasterListCommand : IRequest<Envelope<ModifyResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public List<string> DocumentMIDList { get; set; }
        public bool IsAssignOthers { get; set; } = false;
        /// <summary>
        /// Ignored unless IsAssignOthers is true. In that case a null or empty value clears the
        /// assignment instead of setting it.
        /// </summary>
        public string AssignedTo { get; set; }
    }

    public class AssignStockTakeMasterListHandler : IRequestHandler<AssignStockTakeMasterListCommand, Envelope<ModifyResponseWelroNia>>
    {
        private IHttpContextAccessor httpContextAccessor;
        private readonly IApplicationDbContext dbContext;
        private readonly IWelroNiaService welroNiaService;
        private readonly IAuditService auditService;

        public AssignStockTakeMasterListHandler(
             IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService
            )
        {
            this.httpContextAccessor = httpContextAccessor;
            this.dbContext = dbContext;
            this.welroNiaService = welroNiaService;
            this.auditService = auditService;
        }

        public async Task<Envelope<ModifyResponseWelroNia>> Handle(AssignStockTakeMasterListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = httpContextAccessor.GetUserId();
                string assignedToUserId = request.IsAssignOthers ? request.AssignedTo : userId;

                List<string> permissionList = httpContextAccessor.AllUserPermission();

                // Holders of this exact permission string may overwrite an existing assignment.
                // The comparison is case-sensitive.
                bool EnableChangeAssign = permissionList.Any(x => x == "Integration.StockTake.ASSIGN MASTER");

                ModifyResponseWelroNia resultResponse = new ModifyResponseWelroNia
                {
                    CheckWelroNiaSetup = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID })
                };

                // An unconfigured tenant gets Ok, and no document is read or changed.
                if (!resultResponse.CheckWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<ModifyResponseWelroNia>.Result.Ok(resultResponse);
                }

                // Setup can pass without a current connection. That case returns BadRequest before
                // any document is read.
                if (resultResponse.CheckWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<ModifyResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                }

                // An empty assignee means unassign: the user lookup is skipped, and every document
                // that passes the checks gets an empty AssignedTo. Otherwise the lookup runs once,
                // before the loop, and compares IDs in lower case, so an ID with different letter
                // case still finds the user.
                bool isAssignedUserIDExist = !string.IsNullOrEmpty(assignedToUserId);
                bool isAssignedUserExistInDB = true;
                if (isAssignedUserIDExist)
                {
                    ApplicationUser existAssignedUser = await dbContext.Users
                        .Where(c => c.Id.ToLower() == assignedToUserId.ToLower())
                        .FirstOrDefaultAsync();

                    if (existAssignedUser == null)
                    {
                        isAssignedUserExistInDB = false;
                    }
                }

                List<AcWelroNiaStockTakeM> updateMList = new List<AcWelroNiaStockTakeM>();

                foreach (string documentMID in request.DocumentMIDList)
                {
                    // Documents are matched on the ConnectionID sent in the request together with
                    // the document ID. Each requested ID costs one query.
                    AcWelroNiaStockTakeM existStockTakeM = await dbContext.AcWelroNiaStockTakeM
                        .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeMID == documentMID)
                        .FirstOrDefaultAsync();

                    if (existStockTakeM == null)
                    {
                        resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                        {
                            DocumentMID = documentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTake + "(" + documentMID + ")")
                        });
                        continue;
                    }

                    // The checks run in a fixed order. Each failure adds one entry and moves on to
                    // the next ID, so a document reports only its first failing reason.
                    if (existStockTakeM.Status == (int)StockTakeStatusEnum.Processing)
                    {
                        resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                        {
                            DocumentMID = documentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.ValidationError_AssignFailed_Processing, AppResources.Resource.WelroNia_StockTake + "(" + documentMID + ")")
                        });
                        continue;
                    }

                    if (existStockTakeM.Status == (int)StockTakeStatusEnum.Completed)
                    {
                        resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                        {
                            DocumentMID = documentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.ValidationError_AssignFailed_Completed, AppResources.Resource.WelroNia_StockTake + "(" + documentMID + ")")
                        });
                        continue;
                    }

                    // Without the permission, any non-empty current assignee blocks the change,
                    // even when the new assignee is the same user.
                    if (!string.IsNullOrEmpty(existStockTakeM.AssignedTo) && !EnableChangeAssign)
                    {
                        resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                        {
                            DocumentMID = documentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.ValidationError_AssignFailed_Assigned, AppResources.Resource.WelroNia_StockTake + "(" + documentMID + ")")
                        });
                        continue;
                    }

                    if (isAssignedUserIDExist)
                    {
                        // The missing-user result is decided once, so when the user is not found,
                        // every document that reaches this point fails with the same message.
                        if (!isAssignedUserExistInDB)
                        {
                            resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                            {
                                DocumentMID = documentMID,
                                IsSuccess = false,
                                Message = string.Format(AppResources.Resource.Item_NotFound, "Assigned User")
                            });
                            continue;
                        }

                        existStockTakeM.AssignedTo = assignedToUserId;
                    }
                    else
                    {
                        existStockTakeM.AssignedTo = "";
                    }

                    existStockTakeM.AssignedBy = userId;
                    existStockTakeM.AssignedOn = DateTime.UtcNow;

                    // Passing documents are only changed in memory here. Their success entries are
                    // added before the save, so if the save fails they are discarded and
                    // ServerError is returned instead.
                    updateMList.Add(existStockTakeM);

                    resultResponse.ModifyResponseList.Add(new ExecResponseWelroNia
                    {
                        DocumentMID = documentMID,
                        IsSuccess = true,
                        Message = string.Format(AppResources.Resource.Item_Update_Successfully, AppResources.Resource.WelroNia_StockTake + "(" + documentMID + ")")
                    });
                }

                // UpdateRange and SaveChangesAsync run in one ambient transaction, so all passing
                // documents are saved together or none is. An empty list still runs the save.
                using (var transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    dbContext.AcWelroNiaStockTakeM.UpdateRange(updateMList);
                    await dbContext.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                // Audit entries are written after the commit, one per saved document. A failure
                // here reaches the catch and returns ServerError, although the updates are already
                // stored.
                foreach (var doc in updateMList)
                {
                    await auditService.LogAudit(dbContext, "AcStockTakeM", "Modified", doc.AcWelroNiaStockTakeMID, userId, Newtonsoft.Json.JsonConvert.SerializeObject(doc));
                }

                return Envelope<ModifyResponseWelroNia>.Result.Ok(resultResponse);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the setup check or the user lookup, returns
                // only its message. Nothing is logged here.
                return Envelope<ModifyResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
}
