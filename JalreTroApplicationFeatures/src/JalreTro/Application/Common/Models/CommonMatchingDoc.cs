namespace JalreTro.Application.Common.Models;

/// <summary>
/// One source document that detail lines were matched against: its type and number.
/// </summary>
public class CommonMatchingDoc
{
    public string MatchingDocType { get; set; }

    public string MatchingDocMID { get; set; }
}
