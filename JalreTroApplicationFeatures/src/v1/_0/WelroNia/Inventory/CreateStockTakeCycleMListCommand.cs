/*
 * Defines the request shapes for sending stock take cycle headers together with their detail lines
 * for one connection and terminal. Each CreateStockTakeCycleM header carries location, bay, shelf
 * and totals, plus a list of CreateStockTakeCycleD lines holding stock, unit, barcode and
 * quantity. Initializers set defaults so that fields a caller leaves out arrive with usable
 * values.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Same connection and terminal envelope as the header-only command, but each entry nests its
    /// detail lines.
    /// </summary>
    public class CreateStockTakeCycleMListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public List<CreateStockTakeCycleM> StockTakeCycleList { get; set; }
    }

    public class CreateStockTakeCycleM
    {
        public string DocumentMID { get; set; }
        public string? RefId { get; set; }
        public DateTime DocumentDate { get; set; }
        public string StockTakeCycleID { get; set; }
        public string? AcDYMCompanyID { get; set; }
        public string LocationID { get; set; }
        /// <summary>
        /// Bay and Shelf default to "NA" when not supplied, so they are not null unless a caller
        /// sets null explicitly.
        /// </summary>
        public string Bay { get; set; } = "NA";
        public string Shelf { get; set; } = "NA";
        public int Status { get; set; }
        public int TotalItem { get; set; } = 0;
        public string Remark { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Starts as an empty list, so a header sent without details yields zero lines rather than
        /// a null list.
        /// </summary>
        public List<CreateStockTakeCycleD> StockTakeCycleDList { get; set; } = new List<CreateStockTakeCycleD>();
    }

    public class CreateStockTakeCycleD
    {
        public string DocumentDID { get; set; }
        public string StockID { get; set; }
        public string UnitID { get; set; }
        public string StockBarcode { get; set; }
        public decimal Quantity { get; set; } = 0;
        public int ItemNo { get; set; } = 0;
        public string Remark { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
