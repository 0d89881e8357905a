using System.Globalization;
using MelnoLia.Controls.Data;

namespace MelnoLia.Controls.Query;

/// <summary>
/// Writes an <see cref="SsQuery"/> as the query string a remote list endpoint reads:
/// one <c>filter=Key:Operator:Value</c> per filter, one <c>sort=Key</c> or <c>sort=Key desc</c>
/// per sort, then <c>skip</c> and <c>take</c>. Values are escaped and written in the invariant
/// culture.
/// </summary>
public static class SsQueryString
{
    /// <summary>
    /// Returns "" when there is nothing to send: no filters, no sorts, a zero skip and an
    /// unbounded take, as in <see cref="SsQuery.All"/>.
    /// </summary>
    public static string Encode(SsQuery query)
    {
        var parts = new List<string>();
        foreach (var filter in query.Filters)
            parts.Add("filter=" + Uri.EscapeDataString($"{filter.Key}:{filter.Operator}:{Format(filter.Value)}"));
        foreach (var sort in query.Sorts)
            parts.Add("sort=" + Uri.EscapeDataString(sort.Descending ? sort.Key + " desc" : sort.Key));
        if (query.Skip > 0)
            parts.Add("skip=" + query.Skip.ToString(CultureInfo.InvariantCulture));
        if (query.Take != int.MaxValue)
            parts.Add("take=" + query.Take.ToString(CultureInfo.InvariantCulture));
        return string.Join("&", parts);
    }

    // Dates are written round-trip ("O") so the endpoint reads back the same instant.
    private static string Format(object? value) => value switch
    {
        null => "",
        DateTime or DateTimeOffset => ((IFormattable)value).ToString("O", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
    };
}
