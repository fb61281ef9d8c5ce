using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using JalreTro.Application.Common.Models;
using System.Linq.Expressions;
using System.Reflection;

namespace JalreTro.Application.Common.Extensions;

public static class PagedListExtensions
{
    /// <summary>
    /// Pages are numbered from 1. A page number below 1 reads the first page, and a page size of
    /// 0 or less puts every row on one page.
    /// </summary>
    public static async Task<PagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageNumber, int rowsPerPage)
    {
        // EF Core queries count and page in the database; other queryables are paged in memory.
        if (source.Provider is not IAsyncQueryProvider)
            return source.AsEnumerable().ToPagedList(pageNumber, rowsPerPage);

        var totalRows = await source.CountAsync();
        var (page, size) = Normalize(pageNumber, rowsPerPage, totalRows);
        var items = await source.Skip((page - 1) * size).Take(size).ToListAsync();

        return Create(items, page, size, totalRows);
    }

    public static Task<PagedList<T>> ToPagedListAsync<T>(this IEnumerable<T> source, int pageNumber, int rowsPerPage)
    {
        return Task.FromResult(source.ToPagedList(pageNumber, rowsPerPage));
    }

    private static PagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageNumber, int rowsPerPage)
    {
        var rows = source.ToList();
        var (page, size) = Normalize(pageNumber, rowsPerPage, rows.Count);

        return Create(rows.Skip((page - 1) * size).Take(size).ToList(), page, size, rows.Count);
    }

    private static (int page, int size) Normalize(int pageNumber, int rowsPerPage, int totalRows)
    {
        var size = rowsPerPage > 0 ? rowsPerPage : Math.Max(totalRows, 1);
        return (Math.Max(pageNumber, 1), size);
    }

    private static PagedList<T> Create<T>(List<T> items, int page, int size, int totalRows)
    {
        return new PagedList<T>
        {
            Items = items,
            CurrentPage = page,
            TotalRowsPerPage = size,
            TotalRows = totalRows,
            TotalPages = (int)Math.Ceiling(totalRows / (double)size),
        };
    }

    /// <summary>
    /// Orders by "Property" or "Property desc" ("asc" may be written too); several keys are
    /// separated by commas. Property names are matched without regard to case, and a name the
    /// type does not have is ignored.
    /// </summary>
    public static IQueryable<T> SortBy<T>(this IQueryable<T> source, string sortBy)
    {
        var ordered = false;
        foreach (var (property, descending) in ParseSort<T>(sortBy))
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var keySelector = Expression.Lambda(Expression.Property(parameter, property), parameter);
            var method = (ordered ? (descending ? "ThenByDescending" : "ThenBy") : (descending ? "OrderByDescending" : "OrderBy"));

            source = source.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                new[] { typeof(T), property.PropertyType }, source.Expression, Expression.Quote(keySelector)));
            ordered = true;
        }

        return source;
    }

    public static IEnumerable<T> SortBy<T>(this IEnumerable<T> source, string sortBy)
    {
        return source.AsQueryable().SortBy(sortBy);
    }

    private static IEnumerable<(PropertyInfo property, bool descending)> ParseSort<T>(string sortBy)
    {
        if (string.IsNullOrWhiteSpace(sortBy))
            yield break;

        foreach (var part in sortBy.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var property = typeof(T).GetProperty(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property is null)
                continue;

            var descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            yield return (property, descending);
        }
    }
}
