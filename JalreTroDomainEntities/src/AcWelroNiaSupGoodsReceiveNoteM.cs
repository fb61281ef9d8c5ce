/*
 * Represents the header of a supplier goods receive note: date, status, supplier and DO number,
 * terms, currency and rate, location, company and stock department. It also holds posting details
 * and GRR-prefixed fields for a linked purchase order, supplier invoice and final amount, plus two
 * unmapped counts.
 */
using JalreTro.Domain.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using JalreTro.Domain.Common.Contracts;


/// <summary>
/// The class is declared outside any namespace, unlike the other entities.
/// </summary>
public class AcWelroNiaSupGoodsReceiveNoteM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReceiveNoteMID { get; set; } = default!;
    public DateTime DocumentDate { get; set; } = default!;
    public int Status { get; set; } = default!;
    public string SupplierDONumber { get; set; } = default!;

    public string AcWelroNiaConnectionID { get; set; } = default!;
    public string AcWelroNiaTerminalID { get; set; } = default!;
    public string AcDYMSupplierID { get; set; } = default!;

    public string AcDYMTermID { get; set; } = default!;
    public string AcDYMCurrencyID { get; set; } = default!;

    /// <summary>
    /// DebuggerBrowsable Never hides this backing field in the debugger, so only the property shows
    /// there. The property just reads and writes the field, which starts at 0.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal _AcDYMCurrencyRate = 0;
    public decimal AcDYMCurrencyRate
    {
        get { return _AcDYMCurrencyRate; }
        set { _AcDYMCurrencyRate = value; }
    }

    public string AcDYMLocationID { get; set; } = default!;
    public string AcDYMCompanyID { get; set; } = default!;
    /// <summary>
    /// TotalItem is mapped with the note, unlike the NotMapped TotalItems further down.
    /// </summary>
    public Int32 TotalItem { get; set; } = 0;
    public bool IsPendingApproval { get; set; } = false;
    /// <summary>
    /// A new note takes "NA_LEVEL2" as its stock department until another value is assigned.
    /// </summary>
    public string AcDYMStockDepartmentID { get; set; } = "NA_LEVEL2";
    public string Remark { get; set; } = default!;
    public string CreatedBy { get; set; } = default!;
    public DateTime CreatedOn { get; set; } = default!;
    public string? ModifiedBy { get; set; } = default!;
    public DateTime? ModifiedOn { get; set; } = default!;
    public string? DeletedBy { get; set; } = default!;
    public DateTime? DeletedOn { get; set; } = default!;
    /// <summary>
    /// The GRR purchase order and DO numbers start as empty strings rather than null.
    /// </summary>
    public string GRRAcSupPurchaseOrderMID { get; set; } = "";
    public string GRRSupplierDONumber { get; set; } = "";
    public DateTime? PostDate { get; set; } = default!;
    public string? PostMID { get; set; } = default!;
    public string IsConsignmentINStockOnly { get; set; } = "N";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal _GRRDocumentFinalAmount = 0;
    public decimal GRRDocumentFinalAmount
    {
        get { return _GRRDocumentFinalAmount; }
        set { _GRRDocumentFinalAmount = value; }
    }
    public string GRRSupplierInvoiceNumber { get; set; } = default!;
    public DateTime? GRRSupplierInvoiceDate { get; set; } = default!;
    public string AcSupGoodsReceiveRecordMID { get; set; } = "";
    /// <summary>
    /// NotMapped keeps TotalItems and TotalPages out of the database mapping, so they exist only on
    /// the object in memory.
    /// </summary>
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    [NotMapped]
    public int TotalPages { get; set; } = 0;
    public string? ConcurrencyStamp { get; set; } = default!;
}
