/*
 * Pairs a WelroNia setup check with two separate results: an execution response and a sync
 * execution response.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Common.Models;

public class CommonResponseWelroNia
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    public ExecResponseWelroNia Response { get; set; }

    public ExecResponseWelroNia SyncExecResponse { get; set; }
}
