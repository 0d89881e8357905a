namespace MelnoLia.Controls.Models;

/// <summary>
/// One option in the secondary-sort dropdown emitted by
/// <c>SsIndexFilter.SortByOptionsJson</c>. The seed method
/// (<c>liFilter({ sort: { options: [...], default: { field: "..." } } })</c>) builds
/// the persisted JSON; the host parses it back into a list of these for chip rendering.
/// </summary>
public class SsSortOption
{
    /// <summary>Visible label in the dropdown (e.g. "Số hiệu tăng dần").</summary>
    public string Label { get; set; } = "";

    /// <summary>
    /// Field reference, optionally with Syncfusion-style direction suffix:
    /// <c>"Name.keyword asc"</c> / <c>"Name.keyword desc"</c>.
    /// </summary>
    public string Value { get; set; } = "";
}

/// <summary>
/// Payload emitted by <c>&lt;SsSortByDropdown /&gt;</c>'s <c>OnSortChanged</c>
/// EventCallback. The host's <c>FetchSkinsAsync</c> override maps this onto its
/// own POST body shape (<c>body.sort.orderByFields: forFielsS</c>)
/// for <c>/_search</c>.
/// </summary>
public class SsSortChangedArgs
{
    /// <summary>Bare field reference, no direction suffix (e.g. <c>"Name.keyword"</c>).</summary>
    public string SortBy { get; set; } = "";
    /// <summary>
    /// Defaults to ascending, so an args object built without setting this flag sorts ascending.
    /// </summary>
    public bool Ascending { get; set; } = true;
}

/// <summary>
/// Hierarchical action-tier vocabulary for <c>SsMembership.RoleIn</c>. Strings,
/// not an enum, so future tiers (e.g. <c>Auditor</c>) drop in without a code
/// change — the renderer just compares against the value the host issued.
/// </summary>
public static class SsMembershipRoles
{
    /// <summary>
    /// These values are compared as exact strings against host-issued values, so changing the
    /// casing or spelling here breaks matching.
    /// </summary>
    public const string Owner   = "Owner";
    public const string Admin   = "Admin";
    public const string Member  = "Member";
    public const string Guest   = "Guest";
    public const string Pending = "Pending";

    /// <summary>All tiers in canonical descending order. Used by the tier badge picker.</summary>
    public static readonly IReadOnlyList<string> All = new[] { Owner, Admin, Member, Guest, Pending };
}
