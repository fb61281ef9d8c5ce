/*
 * Handles a MediatR command that sets IsSandbox on the AcSystemTellaNex row and saves it,
 * returning the stored value and a formatted success message. When the table has no row, it
 * returns NotFound and changes nothing.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.UpdateSystemSetting
{
    /// <summary>
    /// Switches the whole system between the SEP sandbox and the live SEP portal
    /// (AcSystemTellaNex.IsSandbox), which SEP registration and recovery read.
    /// </summary>
    public class UpdateSystemSettingCommand : IRequest<Envelope<UpdateSystemSettingResponse>>
    {
        public bool IsSandbox { get; set; }

        public class UpdateSystemSettingCommandHandler : IRequestHandler<UpdateSystemSettingCommand, Envelope<UpdateSystemSettingResponse>>
        {
            private readonly IApplicationDbContext _dbContext;

            public UpdateSystemSettingCommandHandler(IApplicationDbContext dbContext)
            {
                _dbContext = dbContext;
            }

            public async Task<Envelope<UpdateSystemSettingResponse>> Handle(UpdateSystemSettingCommand request, CancellationToken cancellationToken)
            {
                // Takes the first row the context returns, with no SystemDesc match and with query
                // filters in force, so the table is treated as a single settings row.
                var systemSetting = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync(cancellationToken);
                if (systemSetting == null)
                    return Envelope<UpdateSystemSettingResponse>.Result.NotFound(Resource.Dialog_VersionNotFoundLabel, false);

                systemSetting.IsSandbox = request.IsSandbox;
                // The row was loaded tracked, so setting the property and calling SaveChangesAsync
                // is enough to write it.
                await _dbContext.SaveChangesAsync(cancellationToken);

                // The success message is formatted from the resource text with the literal
                // property name "IsSandbox".
                return Envelope<UpdateSystemSettingResponse>.Result.Ok(new UpdateSystemSettingResponse
                {
                    IsSandbox = systemSetting.IsSandbox,
                    SuccessMessage = string.Format(Resource.Item_Update_Successfully, nameof(systemSetting.IsSandbox))
                });
            }
        }
    }

    public class UpdateSystemSettingResponse
    {
        public bool IsSandbox { get; set; }
        public string SuccessMessage { get; set; }
    }
}
