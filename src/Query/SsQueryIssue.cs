namespace MelnoLia.Controls.Query;

/// <summary>Which part of an <see cref="Data.SsQuery"/> an issue was found in.</summary>
public enum SsQueryPart { Filter, Sort }

/// <summary>
/// What a data source found wrong with one key of a query. Renamed is informational: the query
/// still ran under the column's current key.
/// </summary>
public enum SsQueryIssueKind { UnknownField, Renamed, InvalidValue }

/// <summary>
/// One key of a query that a data source could not use as given. <c>ResolvedKey</c> carries the
/// current key of a Renamed column.
/// </summary>
public sealed record SsQueryIssue(string Key, SsQueryPart Part, SsQueryIssueKind Kind, string? ResolvedKey = null);
