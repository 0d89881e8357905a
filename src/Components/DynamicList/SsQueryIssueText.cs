/*
 * Turns a query issue into one localized line, picking the resource key from the issue kind and,
 * for unknown keys, from the part.
 */
using Microsoft.Extensions.Localization;
using MelnoLia.Controls.Query;
using MelnoLia.Controls.Resources;

namespace MelnoLia.Controls.Components.DynamicList;

/// <summary>Localized one-line summary of a <see cref="SsQueryIssue"/>.</summary>
internal static class SsQueryIssueText
{
    /// <summary>
    /// Renamed passes both the old key and the resolved key, with an empty string when there is no
    /// resolved key. Any kind other than Renamed or InvalidValue falls to the unknown branch, where
    /// every part other than Filter is reported as a sort.
    /// </summary>
    public static string IssueText(SsQueryIssue issue, IStringLocalizer<SsStrings> l) =>
        issue.Kind switch
        {
            SsQueryIssueKind.Renamed => l["QueryIssueRenamed", issue.Key, issue.ResolvedKey ?? ""],
            SsQueryIssueKind.InvalidValue => l["QueryIssueInvalidValue", issue.Key],
            _ => issue.Part == SsQueryPart.Filter
                ? l["QueryIssueFilterUnknown", issue.Key]
                : l["QueryIssueSortUnknown", issue.Key],
        };
}
