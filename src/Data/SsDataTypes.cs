using MelnoLia.Controls.Query;

namespace MelnoLia.Controls.Data;

/// <summary>
/// Comparison operator of a single <see cref="SsFilter"/>. A provider applies it against the
/// provider-native field; the models never carry provider types.
/// </summary>
public enum SsFilterOperator
{
    /// <summary>
    /// Values are compared by name rather than by number, since none are assigned explicitly.
    /// Inserting a member mid-list shifts every later ordinal, so persisted or serialized numeric
    /// values would change meaning.
    /// </summary>
    Equals,
    NotEquals,
    /// <summary>
    /// Contains is the one operator that suggests a substring or membership test rather than
    /// ordering. Providers whose native fields are not text or collections have to decide their own
    /// behaviour for it.
    /// </summary>
    Contains,
    GreaterThan,
    GreaterOrEqual,
    LessThan,
    LessOrEqual
}

/// <summary>
/// One filter term of an <see cref="SsQuery"/>: <c>Key</c> is the generic
/// <see cref="Fields.SsFieldKey"/> string (the same key a column/part field declares), <c>Value</c>
/// is the comparand.
/// </summary>
public sealed record SsFilter(string Key, SsFilterOperator Operator, object? Value);

/// <summary>
/// One sort term of an <see cref="SsQuery"/>: <c>Key</c> is an <see cref="Fields.SsFieldKey"/>
/// string, <c>Descending</c> flips the direction.
/// </summary>
public sealed record SsSort(string Key, bool Descending);

/// <summary>
/// The provider-neutral request for a data grid: filter + order + page, addressed through generic
/// <see cref="Fields.SsFieldKey"/> strings. It crosses the <see cref="Providers.ISsDataProvider"/>
/// boundary as-is; each provider lowers it to its native query form. There is deliberately no
/// provider vocabulary inside — that is the point of the indirection.
/// </summary>
public sealed record SsQuery(
    IReadOnlyList<SsFilter> Filters,
    IReadOnlyList<SsSort> Sorts,
    int Skip,
    int Take)
{
    /// <summary>The unbounded, unfiltered request.</summary>
    public static readonly SsQuery All = new(
        Array.Empty<SsFilter>(),
        Array.Empty<SsSort>(),
        0,
        int.MaxValue);
}

/// <summary>
/// A page of items plus the total matching count — the universal page result of a data provider.
/// </summary>
public sealed record SsDataPage<TItem>(IReadOnlyList<TItem> Items, int TotalCount, IReadOnlyList<SsQueryIssue>? Issues = null);
