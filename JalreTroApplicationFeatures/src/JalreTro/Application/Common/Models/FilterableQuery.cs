namespace JalreTro.Application.Common.Models;

/// <summary>
/// Paging, search and sort fields shared by the list queries. SortBy takes "Property" or
/// "Property desc", comma-separated for more than one key.
/// </summary>
public class FilterableQuery
{
    public string? SearchText { get; set; }

    public string? SortBy { get; set; }

    public int PageNumber { get; set; }

    public int RowsPerPage { get; set; }
}
