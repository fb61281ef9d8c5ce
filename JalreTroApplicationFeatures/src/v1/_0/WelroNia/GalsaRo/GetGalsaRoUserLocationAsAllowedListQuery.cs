using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoUserLocationAsAllowedListQuery : IRequest<Envelope<GetGalsaRoUserLocationAsAllowedListResponse>> {
	public string ConnectionID { get; set; }
}

/// <summary>
/// IsGalsaroUserLinked defaults to true, so every unlinked path sets it false explicitly.
/// LocationAlloweds starts as an empty list.
/// </summary>
public class GetGalsaRoUserLocationAsAllowedListResponse {
	public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

	public bool IsGalsaroUserLinked { get; set; } = true;
	public List<string> LocationAlloweds { get; set; } = [];
}
