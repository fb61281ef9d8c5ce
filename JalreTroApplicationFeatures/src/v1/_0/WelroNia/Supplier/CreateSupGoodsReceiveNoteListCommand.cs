/*
 * Carries a batch of supplier goods receive notes, each with its own detail lines, as one MediatR
 * request answered with an Envelope of SyncResponseWelroNia. The outer command ties the batch to a
 * ConnectionID and a TerminalID. Each note holds header values plus a list of
 * CreateSupGoodsReceiveNoteD lines.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class CreateSupGoodsReceiveNoteListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    /// <summary>
    /// This has no initializer, so it stays null when the caller sends no list, and any reader must
    /// allow for that.
    /// </summary>
    public List<CreateSupGoodsReceiveNote> SupGoodsReceiveNoteList { get; set; }
}

public class CreateSupGoodsReceiveNote
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string SupplierDONumber { get; set; }
    public string SupplierID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; } = 0;

    /// <summary>
    /// This value applies only when the caller leaves the department out. Any value the caller sets
    /// replaces it, including null.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";


    public string LocationID { get; set; }
    public int Status { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// The GRR fields start as empty strings or zero rather than null. A note with no linked
    /// receive record therefore still carries defined values.
    /// </summary>
    public string GRRAcSupPurchaseOrderMID { get; set; } = "";
    public string GRRSupplierDONumber { get; set; } = "";
    public decimal GRRDocumentFinalAmount { get; set; } = 0;
    public DateTime? GRRSupplierInvoiceDate { get; set; }
    public string GRRSupplierInvoiceNumber { get; set; } = "";
    public string AcSupGoodsReceiveRecordMID { get; set; } = "";
    public int TotalItem { get; set; } = 0;
    public DateTime CreatedOn { get; set; }
    public bool IsConsignmentINStockOnly { get; set; } = false;
    public bool IsPendingApproval { get; set; } = false;
    /// <summary>
    /// This starts as an empty list, so a note sent without lines has zero items rather than a null
    /// list.
    /// </summary>
    public List<CreateSupGoodsReceiveNoteD> SupGoodsReceiveNoteDList { get; set; } = new List<CreateSupGoodsReceiveNoteD>();
}

public class CreateSupGoodsReceiveNoteD 
{
    public string DocumentDID { get; set; }
    public string StockID { get; set; }
    public string UnitID { get; set; }
    public string StockBarcode { get; set; }
    public decimal UnitPrice { get; set; } = 0;
    public decimal Quantity { get; set; } = 0;
    public bool IsFOC { get; set; } = false;
    public string Remark { get; set; }
    public DateTime CreateOn { get; set; }
    public int ItemNo { get; set; } = 0;
    public bool IsMatch { get; set; } = false;
    public string MatchDocumentNo { get; set; } = "";
    public string MatchType { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
}
