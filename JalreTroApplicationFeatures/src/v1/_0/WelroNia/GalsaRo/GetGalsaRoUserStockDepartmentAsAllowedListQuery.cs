/*
 * Declares the stock-department query, which carries only the ConnectionID its validator requires,
 * and the response the handler fills with the setup result, a linked flag and the allowed
 * departments. GalsaRoStockDepartmentAllowed is the row shape Dapper fills from the view.
 */
using MediatR;
using JalreTro.Domain.Entities;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoUserStockDepartmentAsAllowedListQuery : IRequest<Envelope<GetGalsaRoUserStockDepartmentAsAllowedListResponse>> {
	public string ConnectionID { get; set; }
}

/// <summary>
/// IsGalsaroUserLinked defaults to true, so every unlinked path sets it false explicitly.
/// StockDepartmentAlloweds starts as an empty list.
/// </summary>
public class GetGalsaRoUserStockDepartmentAsAllowedListResponse {
	public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

	public bool IsGalsaroUserLinked { get; set; } = true;
	public List<GalsaRoStockDepartmentAllowed> StockDepartmentAlloweds { get; set; } = [];
}

/// <summary>
/// Property names must equal the selected column names; a renamed property is silently left null
/// rather than raising an error.
/// </summary>
public class GalsaRoStockDepartmentAllowed {
	public string AcStockDepartmentID { get; set; }
	public string AcStockDepartmentDesc { get; set; }
	public string AcStockDepartmentIDParentIDLevel2 { get; set; }
}
