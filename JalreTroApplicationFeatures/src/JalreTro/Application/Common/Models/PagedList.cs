/*
 * One page of items with the current page number, page count, total row count and page size.
 */
namespace JalreTro.Application.Common.Models;

public class PagedList<T>
{
    public List<T> Items { get; set; } = new();

    public int CurrentPage { get; set; }

    public int TotalPages { get; set; }

    public int TotalRows { get; set; }

    public int TotalRowsPerPage { get; set; }
}
