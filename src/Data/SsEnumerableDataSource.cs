using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Query;

namespace MelnoLia.Controls.Data;

/// <summary>
/// <see cref="ISsDataSource{TItem}"/> that evaluates the query against a local <see cref="IEnumerable{T}"/>.
/// It resolves the query's column keys through the supplied <see cref="SsListDefinition"/>'s <c>ValueAccessor</c>s
/// (and coerces the raw filter values toward each column's declared <c>ValueType</c>), so it must be given the same
/// column source that renders the list. A key the source doesn't recognize is reported as an issue and the filter
/// or sort is left out. The <c>Contains</c> operator is supported only on string columns.
/// </summary>
public sealed class SsEnumerableDataSource<TItem> : ISsDataSource<TItem>
{
    private IEnumerable<TItem> _items;
    private readonly Dictionary<string, Target> _targets;

    /// <param name="items">The sequence of entities to query.</param>
    /// <param name="definition">The list definition — its columns' <see cref="SsColumnDefinition.ValueAccessor"/>s are used to read values off the entities.</param>
    public SsEnumerableDataSource(IEnumerable<TItem> items, SsListDefinition definition)
    {
        _items = items;
        _targets = BuildTargets(definition);
    }

    private static Dictionary<string, Target> BuildTargets(SsListDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);

        var columns = definition.Columns.Where(c => c.ValueAccessor != null).ToList();

        // Case-insensitive so that "name" and "Name" resolve to the same column; a query key is
        // looked up with this comparer in Resolve.
        var targets = new Dictionary<string, Target>(StringComparer.OrdinalIgnoreCase);
        // Current keys are all added first so the former-key pass below can see every one of them.
        // With a single loop, a former key could take a slot that a later column owns as its
        // current key.
        foreach (var column in columns)
            targets[column.Key] = new Target(column.Key, column.ValueAccessor!, ValueTypeOf(column));
        foreach (var column in columns)
            foreach (var formerKey in column.FormerKeys ?? Array.Empty<string>())
                if (!targets.ContainsKey(formerKey))   // a former key never displaces a current one
                    targets[formerKey] = new Target(column.Key, column.ValueAccessor!, ValueTypeOf(column));
        return targets;
    }

    private static Type ValueTypeOf(SsColumnDefinition column)
        => column.ValueType ?? PropertyTypeOf(column.Key) ?? typeof(object);

    // The property type for a column key: the exactly-named public property first, then a case-insensitive match.
    private static Type? PropertyTypeOf(string key)
    {
        var properties = typeof(TItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var property = properties.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.Ordinal))
            ?? properties.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
        return property?.PropertyType;
    }

    public Task<SsDataPage<TItem>> QueryAsync(SsQuery query, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(query);

        var issues = new List<SsQueryIssue>();

        // ---- filters ----
        IEnumerable<TItem> filtered = _items;
        foreach (var rawFilter in query.Filters ?? Array.Empty<SsFilter>())
        {
            // A null filter entry is reported as an unknown field with an empty key and then
            // skipped, so one bad entry doesn't fail the whole query.
            if (rawFilter is null) { issues.Add(new SsQueryIssue("", SsQueryPart.Filter, SsQueryIssueKind.UnknownField)); continue; }
            var target = Resolve(rawFilter.Key, SsQueryPart.Filter, issues);
            if (target is null) continue;
            var predicate = BuildPredicate(target, rawFilter, issues);
            if (predicate is null) continue;
            // The filters are combined with AND.
            filtered = filtered.Where(item => predicate(target.Get(item)));
        }

        // The sequence is materialized once here, so the predicates run a single time and Count is
        // taken over the filtered set before paging.
        var filteredList = filtered.ToList();

        // ---- sorts ----
        IOrderedEnumerable<TItem>? ordered = null;
        foreach (var rawSort in query.Sorts ?? Array.Empty<SsSort>())
        {
            if (rawSort is null) { issues.Add(new SsQueryIssue("", SsQueryPart.Sort, SsQueryIssueKind.UnknownField)); continue; }
            var target = Resolve(rawSort.Key, SsQueryPart.Sort, issues);
            if (target is null) continue;
            // Sorting is by the boxed value, so values in one column must be mutually comparable.
            // Null values are ordered by the default comparer.
            Func<TItem, object?> key = item => target.Get(item);
            // The first valid sort starts the ordering and later ones break ties. Skipped keys
            // don't reset that chain.
            ordered = ordered is null
                ? rawSort.Descending ? filteredList.OrderByDescending(key) : filteredList.OrderBy(key)
                : rawSort.Descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key);
        }

        // ---- paging (and Count over the filtered set) ----
        IEnumerable<TItem> result = (IEnumerable<TItem>?)ordered ?? filteredList;
        // Negative Skip or Take is clamped to 0, so a Take of 0 or less gives an empty page but
        // still a full Count.
        var page = result.Skip(Math.Max(0, query.Skip)).Take(Math.Max(0, query.Take)).ToList();

        // Issues is null rather than an empty list when nothing was reported.
        return Task.FromResult(new SsDataPage<TItem>(page, filteredList.Count, issues.Count == 0 ? null : issues));
    }

    // Resolve a query key (case-insensitively) to a known column, reporting UnknownField if we don't know it.
    private Target? Resolve(string key, SsQueryPart part, List<SsQueryIssue> issues)
    {
        if (key is null || !_targets.TryGetValue(key, out var target))
        {
            issues.Add(new SsQueryIssue(key ?? "", part, SsQueryIssueKind.UnknownField));
            return null;
        }
        // The key matched without matching the canonical key, so it was found through FormerKeys.
        // The query still runs, and the issue tells the caller the current key.
        if (!string.Equals(target.Key, key, StringComparison.OrdinalIgnoreCase))
            issues.Add(new SsQueryIssue(key, part, SsQueryIssueKind.Renamed, target.Key));
        return target;
    }

    // Build the filter's predicate against the column's accessor. Returns null and records an issue if the filter can
    // never match (unsupported Contains, or an uncoercible value). The compiled expression covers the common value
    // types (string/numeric/bool/DateTime/enum); an operator the type can't build is reported as an invalid value.
    private static Func<object?, bool>? BuildPredicate(Target target, SsFilter filter, List<SsQueryIssue> issues)
    {
        // The issue count is recorded here so a failure that already logged a specific issue
        // doesn't get a second, generic InvalidValue.
        var before = issues.Count;
        try { return BuildPredicateCore(target, filter, issues); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or NotSupportedException)
        {
            if (issues.Count == before) issues.Add(new SsQueryIssue(filter.Key, SsQueryPart.Filter, SsQueryIssueKind.InvalidValue));
            return null;
        }
    }

    private static Func<object?, bool>? BuildPredicateCore(Target target, SsFilter filter, List<SsQueryIssue> issues)
    {
        var valueType = target.ValueType;
        var nullableInner = Nullable.GetUnderlyingType(valueType);
        var type = nullableInner ?? valueType;

        // With no declared or property type there is nothing to coerce to, so filtering the column
        // is refused rather than comparing raw objects.
        if (valueType == typeof(object))
        {
            issues.Add(new SsQueryIssue(filter.Key, SsQueryPart.Filter, SsQueryIssueKind.InvalidValue));
            return null;
        }

        if (filter.Operator == SsFilterOperator.Contains)
        {
            if (type != typeof(string))
            {
                issues.Add(new SsQueryIssue(filter.Key, SsQueryPart.Filter, SsQueryIssueKind.InvalidValue));
                return null;
            }

            // A null Contains value becomes "", and every string contains "", so all non-null strings
            // match.
            var needle = filter.Value?.ToString() ?? "";
            return value => value is string s && s.Contains(needle, StringComparison.OrdinalIgnoreCase);
        }

        if (!SsQueryable.TryCoerceValue(filter.Value, type, out var coerced))
        {
            issues.Add(new SsQueryIssue(filter.Key, SsQueryPart.Filter, SsQueryIssueKind.InvalidValue));
            return null;
        }

        // object-parameter expression: (object value) => (target)value <op> coerced
        var param = Expression.Parameter(typeof(object), "value");
        // The cast unboxes to the declared type. It throws at evaluation if the accessor yields a
        // value of another type.
        var extracted = Expression.Convert(param, valueType);
        // Typing the constant to valueType makes both operands match, e.g. int? vs int? instead of
        // int? vs int, which Expression.Equal rejects.
        var constant = Constant(coerced, valueType);

        Expression body = filter.Operator switch
        {
            SsFilterOperator.Equals => Expression.Equal(extracted, constant),
            SsFilterOperator.NotEquals => Expression.NotEqual(extracted, constant),
            SsFilterOperator.GreaterThan => Expression.GreaterThan(extracted, constant),
            SsFilterOperator.GreaterOrEqual => Expression.GreaterThanOrEqual(extracted, constant),
            SsFilterOperator.LessThan => Expression.LessThan(extracted, constant),
            SsFilterOperator.LessOrEqual => Expression.LessThanOrEqual(extracted, constant),
            _ => Expression.Equal(extracted, constant),
        };

        // Building the expression (for example GreaterThan on bool) can throw here, and
        // BuildPredicate turns that into InvalidValue.
        var compiled = Expression.Lambda<Func<object?, bool>>(body, param).Compile();

        // For non-nullable value types a null extracted value cannot match any operator; guard against NREs
        // surfacing as exceptions.
        if (valueType.IsValueType && nullableInner is null)
            return value => value is not null && compiled(value);

        return compiled;
    }

    /// <summary>
    /// A null value gives a typed null constant, which is valid only for reference or nullable
    /// types.
    /// </summary>
    private static Expression Constant(object? value, Type type)
    {
        // A value of another type (e.g. the underlying type of a nullable column) is converted to the target type.
        if (value is not null && !type.IsInstanceOfType(value))
            return Expression.Convert(Expression.Constant(value), type);
        return Expression.Constant(value, type);
    }

    // A column the query may reference: its canonical key, how to read its value off an entity, and its declared type
    // (fall back to typeof(object) for filter-coercion purposes when the source can't declare one).
    private sealed record Target(string Key, Func<object, object?> Get, Type ValueType);
}
