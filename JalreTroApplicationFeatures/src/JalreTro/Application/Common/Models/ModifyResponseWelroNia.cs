/*
 * Holds a setup check and one execution row per modified document; the list starts empty, never
 * null.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Common.Models;

public class ModifyResponseWelroNia
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    public List<ExecResponseWelroNia> ModifyResponseList { get; set; } = new();
}
