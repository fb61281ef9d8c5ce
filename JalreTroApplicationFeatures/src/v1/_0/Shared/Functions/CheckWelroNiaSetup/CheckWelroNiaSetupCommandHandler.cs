/*
 * Passes the whole command to IWelroNiaService.CheckWelroNiaSetup and wraps the result in an Ok
 * envelope. Any exception from the service becomes a ServerError envelope carrying the exception
 * message, so the caller never receives the exception itself.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using AppResources = JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.Shared.Functions.CheckWelroNiaSetup;
public class CheckWelroNiaSetupCommandHandler : IRequestHandler<CheckWelroNiaSetupCommand, Envelope<CheckWelroNiaSetupResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    public CheckWelroNiaSetupCommandHandler(IWelroNiaService welroNiaService)
    {
        _welroNiaService = welroNiaService;
    }

    public async Task<Envelope<CheckWelroNiaSetupResponse>> Handle(CheckWelroNiaSetupCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // The request goes to the service unchanged; this handler adds no checks of its own.
            var response = await _welroNiaService.CheckWelroNiaSetup(request);
            return Envelope<CheckWelroNiaSetupResponse>.Result.Ok(response);
        }
        catch (Exception err)
        {
            return Envelope<CheckWelroNiaSetupResponse>.Result.ServerError(err.Message, false);
        }
    }
}
