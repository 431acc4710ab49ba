/*
 * Part of the API server stand-in: applies the OData query that ODataQuery builds to an in-memory
 * list: $filter of contains(tolower(Field),'term') joined by "or", $orderby, $skip and $top.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using SalesModule.Shared.Infrastructure.Services;

namespace SalesModule.StandIns;

public static partial class ODataStandIn
{
    [GeneratedRegex(@"contains\(tolower\((\w+)\),'((?:[^']|'')*)'\)")]
    private static partial Regex ContainsRegex();

    public static PagedResult<T> Apply<T>(IEnumerable<T> source, string? query)
    {
        var parts = (query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('=', 2))
            .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");

        var items = source;
        if (parts.TryGetValue("$filter", out var filter))
        {
            // Only contains(tolower(Field),'term') clauses are read, and an item passes when any
            // one of them matches, whatever joins them; OData itself would also apply and, not, eq
            // and its other operators.
            var terms = ContainsRegex().Matches(filter)
                .Select(match => (Property: Property<T>(match.Groups[1].Value), Term: match.Groups[2].Value.Replace("''", "'")))
                .ToArray();
            items = items.Where(item => terms.Any(t => t.Property.GetValue(item)?.ToString()?.ToLowerInvariant().Contains(t.Term) is true));
        }

        if (parts.TryGetValue("$orderby", out var orderBy))
        {
            IOrderedEnumerable<T>? ordered = null;
            foreach (var clause in orderBy.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = clause.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var property = Property<T>(words[0]);
                var descending = words.Length > 1 && words[1] == "desc";
                Func<T, object?> key = item => property.GetValue(item);
                ordered = ordered is null
                    ? (descending ? items.OrderByDescending(key, Comparer<object?>.Default) : items.OrderBy(key, Comparer<object?>.Default))
                    : (descending ? ordered.ThenByDescending(key, Comparer<object?>.Default) : ordered.ThenBy(key, Comparer<object?>.Default));
            }
            items = ordered ?? items;
        }

        var all = items.ToList();
        IEnumerable<T> page = all;
        if (parts.TryGetValue("$skip", out var skip)) page = page.Skip(int.Parse(skip));
        if (parts.TryGetValue("$top", out var top)) page = page.Take(int.Parse(top));
        return new PagedResult<T> { Items = page.ToArray(), TotalCount = all.Count };
    }

    private static PropertyInfo Property<T>(string name)
        => typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
           ?? throw new ArgumentException($"Unknown field {name} in the query.");
}
