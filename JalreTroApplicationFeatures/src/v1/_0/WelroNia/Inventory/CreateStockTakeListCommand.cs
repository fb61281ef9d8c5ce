/*
 * Describes the payload for uploading stock takes from a terminal: the command carries the
 * connection, the terminal and a list of stock takes, each holding header fields and its own list
 * of counted lines. The request is answered with an Envelope of SyncResponseWelroNia, and Data
 * hands back the same command instance while both JSON serializers skip it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;
using System.Transactions;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CreateStockTakeListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!;
    public string TerminalID { get; set; } = null!;
    /// <summary>
    /// StockTakeList has no default, so a payload that omits it leaves the property null, unlike
    /// StockTakeDList, which starts as an empty list.
    /// </summary>
    public List<CreateStockTake> StockTakeList { get; set; } = null!;

    /// <summary>
    /// The upload as the handler reads it: its connection, terminal and stock take.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public CreateStockTakeListCommand Data => this;
}
/// <summary>
/// One stock take header; TotalItem and TotalQuantity start at 0 when the payload omits them.
/// </summary>
public class CreateStockTake
{
    public string DocumentMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public string LocationID { get; set; } = null!;
    public int Status { get; set; }
    public string? Remark { get; set; }
    public int TotalItem { get; set; } = 0;
    public decimal TotalQuantity { get; set; } = 0;
    public string? AcDYMCompanyID { get; set; }
    /// <summary>
    /// The post number the terminal already holds for this stock take; empty when none.
    /// </summary>
    public string PostMID { get; set; } = string.Empty;
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }

    public List<CreateStockTakeD> StockTakeDList { get; set; } = new List<CreateStockTakeD>();
}
/// <summary>
/// One counted line of a stock take; Quantity is a decimal, so fractional counts are kept.
/// </summary>
public class CreateStockTakeD
{
    public string DocumentDID { get; set; } = null!;
    public string StockID { get; set; } = null!;
    public string UnitID { get; set; } = null!;
    public string? Description { get; set; }
    public string? StockBarcode { get; set; }
    public decimal Quantity { get; set; } = 0;
    public string? Remark { get; set; }
    public int ItemNo { get; set; } = 0;
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime ActualCreatedOn { get; set; }
}
