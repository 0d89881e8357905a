/*
 * Code-behind for the settings panel of a dynamic list. The parent supplies the columns, saved
 * views and current view id. Column toggles, view saves, deletes and set-default requests go back
 * out through event callbacks. Opening and closing is two-way bound through Open and OpenChanged.
 * Query issues are matched to individual filter or sort rows by key and part, and are turned into
 * CSS classes for highlighting.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Query;
using MelnoLia.Controls.Resources;

namespace MelnoLia.Controls.Components.DynamicList;

public partial class SsDynamicListSettings : ComponentBase
{
    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Parameter] public List<SsColumnDefinition> Columns { get; set; } = new();
    [Parameter] public List<ViewDefinition> Views { get; set; } = new();
    [Parameter] public string? CurrentViewId { get; set; }

    /// <summary>Issues shown beside the current view's filter and sort rows.</summary>
    [Parameter] public IReadOnlyList<SsQueryIssue> Issues { get; set; } = Array.Empty<SsQueryIssue>();

    /// <summary>
    /// Carries the column key together with its new visibility as one tuple.
    /// </summary>
    [Parameter] public EventCallback<(string Key, bool Visible)> OnToggleColumn { get; set; }
    [Parameter] public EventCallback<string> OnSaveView { get; set; }
    [Parameter] public EventCallback<string> OnDeleteView { get; set; }
    [Parameter] public EventCallback<string> OnSetDefault { get; set; }

    /// <summary>
    /// Backing field for the name of a new view; null until assigned.
    /// </summary>
    private string? _newViewName;

    /// <summary>
    /// Only raises OpenChanged with false and never sets Open itself, so the panel closes only once
    /// the parent updates the bound value.
    /// </summary>
    private Task CloseAsync() => OpenChanged.InvokeAsync(false);

    /// <summary>
    /// Returns the first issue with the same part whose key matches ignoring case, or null if none
    /// does; for example, key "name" matches an issue keyed "Name" for the same part.
    /// </summary>
    private SsQueryIssue? IssueFor(string key, SsQueryPart part) =>
        Issues.FirstOrDefault(i => i.Part == part
            && string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// No issue yields an empty class. A Renamed issue adds the renamed modifier on top of the
    /// generic issue class, and every other kind gets only the generic class.
    /// </summary>
    private static string RowClass(SsQueryIssue? issue) =>
        issue is null ? "" : issue.Kind == SsQueryIssueKind.Renamed
            ? "ss-view-row--issue ss-view-row--renamed"
            : "ss-view-row--issue";
}
