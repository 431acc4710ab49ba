/*
 * Turns optional paging, filter and sort settings into query text; PagedResult holds one page of
 * results.
 */
namespace SalesModule.Shared.Infrastructure.Services;

/// <summary>
/// Builds the OData query string of a list call, e.g. $filter=...&amp;$orderby=...&amp;$skip=10&amp;$top=20.
/// </summary>
public class ODataQuery
{
    public int? Skip { get; set; }
    public int? Top { get; set; }
    public string? Filter { get; set; }
    public string? OrderBy { get; set; }

    public override string ToString()
    {
        var parts = new List<string>();
        // Filter and OrderBy are percent-escaped; Skip and Top are numbers and go in as they are.
        if (Filter is not null) parts.Add("$filter=" + Uri.EscapeDataString(Filter));
        if (OrderBy is not null) parts.Add("$orderby=" + Uri.EscapeDataString(OrderBy));
        if (Skip is not null) parts.Add("$skip=" + Skip);
        if (Top is not null) parts.Add("$top=" + Top);
        // Parts that are not set are left out, so a query with nothing set gives an empty string.
        return string.Join("&", parts);
    }
}

public class PagedResult<T>
{
    public T[] Items { get; set; } = [];
    public long TotalCount { get; set; }
}
