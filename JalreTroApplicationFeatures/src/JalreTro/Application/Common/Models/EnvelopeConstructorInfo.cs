using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Common.Models;

/// <summary>
/// What produced an envelope's payload: the procedure it names, the WelroNia connection and the
/// terminal it ran for.
/// </summary>
public class EnvelopeConstructorInfo
{
    public string? Method { get; set; }

    public AcWelroNiaConnections? ConnectionService { get; set; }

    public string? TerminalService { get; set; }
}
