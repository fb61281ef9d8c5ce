/*
 * Holds, for one connection, company, location and DocType, a prefix, last number, digit count,
 * suffix and default flag.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Implements only IConcurrencyStamp, so it has no created, modified or deleted stamps.
/// </summary>
public class AcWelroNiaSysDocNo : IConcurrencyStamp
{
    public string AcWelroNiaSysDocNoID { get; set; } = null!;
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcDYMCompanyID { get; set; } = null!;
    public string AcLocationID { get; set; } = null!;
    public string DocType { get; set; } = null!;
    public string Prefix { get; set; } = null!;
    public int LastNumber { get; set; }
    public int Digits { get; set; }
    public string Suffix { get; set; } = null!;
    public bool IsDefault { get; set; } = false;
    public string ConcurrencyStamp { get; set; } = null!;
}
