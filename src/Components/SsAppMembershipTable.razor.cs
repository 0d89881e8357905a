/*
 * Shows a list of app members as a Radzen data grid and as cards, with the same user, role, status
 * and last-login cells and the same two action buttons in both layouts. BuildRenderTree hands
 * SsAdaptiveList both layouts, the sort choices and SortedItems. When the card view's sort bar
 * changes, HandleSortChanged stores the key and direction, and the next render reorders Items
 * through SortedItems and Order. The change-role and remove buttons pass the clicked row to the
 * host through OnChangeRole and OnRemove. The static helpers build the initials, the status class
 * and label, and the relative last-login text that both layouts use.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

/// <summary>
/// A render-tree component with no markup file: every element, attribute and child component is
/// emitted by hand in BuildRenderTree.
/// </summary>
public class SsAppMembershipTable : ComponentBase
{
    /// <summary>
    /// Each sequence number is a fixed literal tied to its place in this method, so the renderer
    /// can match frames from one render to the next; if a number moves or is reused, the diff
    /// matches the wrong frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-mt");
        builder.AddAttribute(2, "b-z6xvnkvq2m");
        // SsAdaptiveList receives both the grid fragment and the card template, so each layout
        // must be kept in step with the other when a cell changes.
        builder.OpenComponent<SsAdaptiveList<MembershipRowVm>>(3);
        // SortedItems is passed instead of Items so that the card sort key, once chosen, reorders
        // the rows both layouts receive.
        builder.AddComponentParameter(4, "Items", SortedItems);
        builder.AddComponentParameter(5, "IsLoading", IsLoading);
        builder.AddComponentParameter(6, "EmptyMessage", EmptyMessage);
        builder.AddComponentParameter(7, "EmptyIcon", "group_off");
        builder.AddComponentParameter(8, "SortOptions", _sortOptions);
        // The grid fragment renders whatever rows SsAdaptiveList passes in, rather than reading
        // Items itself.
        builder.AddAttribute(9, "GridView", (RenderFragment<IEnumerable<MembershipRowVm>>)(rows => gridBuilder =>
        {
            gridBuilder.OpenComponent<RadzenDataGrid<MembershipRowVm>>(10);
            gridBuilder.AddComponentParameter(11, "Data", rows);
            gridBuilder.AddComponentParameter(12, "AllowSorting", true);
            gridBuilder.AddComponentParameter(13, "AllowFiltering", false);
            gridBuilder.AddComponentParameter(14, "AllowPaging", true);
            // The grid shows 20 rows per page; rows beyond that go to later pages.
            gridBuilder.AddComponentParameter(15, "PageSize", 20);
            gridBuilder.AddComponentParameter(16, "Density", Density.Compact);
            gridBuilder.AddComponentParameter(17, "class", "ss-mt__grid");
            gridBuilder.AddAttribute(18, "Columns", (RenderFragment)(columnsBuilder =>
            {
                columnsBuilder.OpenComponent<RadzenDataGridColumn<MembershipRowVm>>(19);
                columnsBuilder.AddComponentParameter(20, "Title", "User");
                // The Property names are the grid's own sort keys for its header clicks, separate
                // from the card sort keys in _sortOptions.
                columnsBuilder.AddComponentParameter(21, "Property", "DisplayName");
                columnsBuilder.AddComponentParameter(22, "Width", "280px");
                columnsBuilder.AddAttribute(23, "Template", (RenderFragment<MembershipRowVm>)(row => cellBuilder =>
                {
                    cellBuilder.OpenElement(24, "div");
                    cellBuilder.AddAttribute(25, "class", "ss-mt__user-cell");
                    cellBuilder.AddAttribute(26, "b-z6xvnkvq2m");
                    // A row with an avatar URL gets an image; any other row gets a box with the
                    // initials from GetInitials.
                    if (!string.IsNullOrEmpty(row.AvatarUrl))
                    {
                        cellBuilder.OpenElement(27, "img");
                        cellBuilder.AddAttribute(28, "src", row.AvatarUrl);
                        // The alt text falls back to the email only when DisplayName is null.
                        cellBuilder.AddAttribute(29, "alt", row.DisplayName ?? row.Email);
                        cellBuilder.AddAttribute(30, "class", "ss-mt__avatar");
                        cellBuilder.AddAttribute(31, "b-z6xvnkvq2m");
                        cellBuilder.CloseElement();
                    }
                    else
                    {
                        cellBuilder.OpenElement(32, "div");
                        cellBuilder.AddAttribute(33, "class", "ss-mt__avatar ss-mt__avatar--initials");
                        cellBuilder.AddAttribute(34, "b-z6xvnkvq2m");
                        cellBuilder.AddContent(35, GetInitials(row));
                        cellBuilder.CloseElement();
                    }

                    cellBuilder.OpenElement(36, "div");
                    cellBuilder.AddAttribute(37, "class", "ss-mt__user-info");
                    cellBuilder.AddAttribute(38, "b-z6xvnkvq2m");
                    cellBuilder.OpenElement(39, "span");
                    cellBuilder.AddAttribute(40, "class", "ss-mt__user-name");
                    cellBuilder.AddAttribute(41, "b-z6xvnkvq2m");
                    // The name line shows the display name, or the email when the display name is
                    // null or empty.
                    cellBuilder.AddContent(42, string.IsNullOrEmpty(row.DisplayName) ? row.Email : row.DisplayName);
                    cellBuilder.CloseElement();
                    // The email is added as a second line only when a display name was shown, so
                    // the email never appears twice.
                    if (!string.IsNullOrEmpty(row.DisplayName))
                    {
                        cellBuilder.OpenElement(43, "span");
                        cellBuilder.AddAttribute(44, "class", "ss-mt__user-email");
                        cellBuilder.AddAttribute(45, "b-z6xvnkvq2m");
                        cellBuilder.AddContent(46, row.Email);
                        cellBuilder.CloseElement();
                    }
                    cellBuilder.CloseElement();
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                // Whitespace markup between the columns; it only spaces the rendered output.
                columnsBuilder.AddMarkupContent(47, "\n\n                    ");
                columnsBuilder.OpenComponent<RadzenDataGridColumn<MembershipRowVm>>(48);
                columnsBuilder.AddComponentParameter(49, "Title", "Role");
                columnsBuilder.AddComponentParameter(50, "Property", "Role");
                columnsBuilder.AddComponentParameter(51, "Width", "140px");
                columnsBuilder.AddAttribute(52, "Template", (RenderFragment<MembershipRowVm>)(row => cellBuilder =>
                {
                    cellBuilder.OpenElement(53, "span");
                    // The role is lower-cased into a modifier class, so a role of "Admin" yields
                    // ss-mt__role-pill--admin.
                    cellBuilder.AddAttribute(54, "class", "ss-mt__role-pill ss-mt__role-pill--" + row.Role.ToLowerInvariant());
                    cellBuilder.AddAttribute(55, "b-z6xvnkvq2m");
                    cellBuilder.AddContent(56, row.Role);
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(57, "\n\n                    ");
                columnsBuilder.OpenComponent<RadzenDataGridColumn<MembershipRowVm>>(58);
                columnsBuilder.AddComponentParameter(59, "Title", "Status");
                columnsBuilder.AddComponentParameter(60, "Property", "Status");
                columnsBuilder.AddComponentParameter(61, "Width", "130px");
                columnsBuilder.AddAttribute(62, "Template", (RenderFragment<MembershipRowVm>)(row => cellBuilder =>
                {
                    cellBuilder.OpenElement(63, "span");
                    // StatusKey picks the colour modifier and StatusLabel the text, so unknown
                    // statuses take the active style but still show their own enum name.
                    cellBuilder.AddAttribute(64, "class", "ss-mt__status-pill ss-mt__status-pill--" + StatusKey(row.Status));
                    cellBuilder.AddAttribute(65, "b-z6xvnkvq2m");
                    // A fixed dot span comes first, then the status label beside it.
                    cellBuilder.AddMarkupContent(66, "<span class=\"ss-mt__status-dot\" b-z6xvnkvq2m></span>\n                                ");
                    cellBuilder.AddContent(67, StatusLabel(row.Status));
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(68, "\n\n                    ");
                columnsBuilder.OpenComponent<RadzenDataGridColumn<MembershipRowVm>>(69);
                columnsBuilder.AddComponentParameter(70, "Title", "Last login");
                columnsBuilder.AddComponentParameter(71, "Property", "LastLoginAt");
                columnsBuilder.AddComponentParameter(72, "Width", "160px");
                columnsBuilder.AddAttribute(73, "Template", (RenderFragment<MembershipRowVm>)(row => cellBuilder =>
                {
                    cellBuilder.OpenElement(74, "span");
                    cellBuilder.AddAttribute(75, "class", "ss-mt__muted");
                    cellBuilder.AddAttribute(76, "b-z6xvnkvq2m");
                    // Shows relative text such as "5m ago", or "Never" when there is no login.
                    cellBuilder.AddContent(77, FormatDate(row.LastLoginAt));
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(78, "\n\n                    ");
                columnsBuilder.OpenComponent<RadzenDataGridColumn<MembershipRowVm>>(79);
                // The action column has no title and turns sorting and filtering off, since it
                // holds only buttons.
                columnsBuilder.AddComponentParameter(80, "Title", "");
                columnsBuilder.AddComponentParameter(81, "Width", "120px");
                columnsBuilder.AddComponentParameter(82, "Sortable", false);
                columnsBuilder.AddComponentParameter(83, "Filterable", false);
                columnsBuilder.AddAttribute(84, "Template", (RenderFragment<MembershipRowVm>)(row => cellBuilder =>
                {
                    cellBuilder.OpenComponent<RadzenStack>(85);
                    cellBuilder.AddComponentParameter(86, "Orientation", Orientation.Horizontal);
                    cellBuilder.AddComponentParameter(87, "Gap", "0.25rem");
                    // The buttons are pushed to the end of the cell.
                    cellBuilder.AddComponentParameter(88, "JustifyContent", JustifyContent.End);
                    cellBuilder.AddAttribute(89, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<RadzenButton>(90);
                        stackBuilder.AddComponentParameter(91, "Icon", "manage_accounts");
                        stackBuilder.AddComponentParameter(92, "ButtonStyle", ButtonStyle.Light);
                        stackBuilder.AddComponentParameter(93, "Size", ButtonSize.Small);
                        stackBuilder.AddComponentParameter(94, "title", "Change role");
                        // Each lambda captures its own row, so a click reports the row it was
                        // rendered for; creating the callback with this as receiver makes the
                        // component re-render after the handler runs.
                        stackBuilder.AddComponentParameter(95, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeChangeRole(row)));
                        stackBuilder.CloseComponent();
                        stackBuilder.AddMarkupContent(96, "\n                                ");
                        stackBuilder.OpenComponent<RadzenButton>(97);
                        stackBuilder.AddComponentParameter(98, "Icon", "person_remove");
                        stackBuilder.AddComponentParameter(99, "ButtonStyle", ButtonStyle.Light);
                        stackBuilder.AddComponentParameter(100, "Size", ButtonSize.Small);
                        stackBuilder.AddComponentParameter(101, "title", "Remove member");
                        stackBuilder.AddComponentParameter(102, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeRemove(row)));
                        stackBuilder.CloseComponent();
                    }));
                    cellBuilder.CloseComponent();
                }));
                columnsBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        // The card layout repeats the grid's cells in one block: a head with a larger avatar and
        // name, a meta line with role and status pills, and a footer with last login and the same
        // two buttons.
        builder.AddAttribute(103, "CardTemplate", (RenderFragment<MembershipRowVm>)(row => cardBuilder =>
        {
            cardBuilder.OpenElement(104, "div");
            cardBuilder.AddAttribute(105, "class", "ss-mt__card");
            cardBuilder.AddAttribute(106, "b-z6xvnkvq2m");
            cardBuilder.OpenElement(107, "div");
            cardBuilder.AddAttribute(108, "class", "ss-mt__card-head");
            cardBuilder.AddAttribute(109, "b-z6xvnkvq2m");
            // Same avatar-or-initials choice as the grid cell, with the large avatar class added.
            if (!string.IsNullOrEmpty(row.AvatarUrl))
            {
                cardBuilder.OpenElement(110, "img");
                cardBuilder.AddAttribute(111, "src", row.AvatarUrl);
                cardBuilder.AddAttribute(112, "alt", row.DisplayName ?? row.Email);
                cardBuilder.AddAttribute(113, "class", "ss-mt__avatar ss-mt__avatar--lg");
                cardBuilder.AddAttribute(114, "b-z6xvnkvq2m");
                cardBuilder.CloseElement();
            }
            else
            {
                cardBuilder.OpenElement(115, "div");
                cardBuilder.AddAttribute(116, "class", "ss-mt__avatar ss-mt__avatar--lg ss-mt__avatar--initials");
                cardBuilder.AddAttribute(117, "b-z6xvnkvq2m");
                cardBuilder.AddContent(118, GetInitials(row));
                cardBuilder.CloseElement();
            }

            cardBuilder.OpenElement(119, "div");
            cardBuilder.AddAttribute(120, "class", "ss-mt__card-info");
            cardBuilder.AddAttribute(121, "b-z6xvnkvq2m");
            cardBuilder.OpenElement(122, "span");
            cardBuilder.AddAttribute(123, "class", "ss-mt__user-name");
            cardBuilder.AddAttribute(124, "b-z6xvnkvq2m");
            // As in the grid, the email replaces an empty display name and is only repeated below
            // a real one.
            cardBuilder.AddContent(125, string.IsNullOrEmpty(row.DisplayName) ? row.Email : row.DisplayName);
            cardBuilder.CloseElement();
            if (!string.IsNullOrEmpty(row.DisplayName))
            {
                cardBuilder.OpenElement(126, "span");
                cardBuilder.AddAttribute(127, "class", "ss-mt__user-email");
                cardBuilder.AddAttribute(128, "b-z6xvnkvq2m");
                cardBuilder.AddContent(129, row.Email);
                cardBuilder.CloseElement();
            }
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(130, "\n                ");
            cardBuilder.OpenElement(131, "div");
            cardBuilder.AddAttribute(132, "class", "ss-mt__card-meta");
            cardBuilder.AddAttribute(133, "b-z6xvnkvq2m");
            cardBuilder.OpenElement(134, "span");
            cardBuilder.AddAttribute(135, "class", "ss-mt__role-pill ss-mt__role-pill--" + row.Role.ToLowerInvariant());
            cardBuilder.AddAttribute(136, "b-z6xvnkvq2m");
            cardBuilder.AddContent(137, row.Role);
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(138, "\n                    ");
            cardBuilder.OpenElement(139, "span");
            cardBuilder.AddAttribute(140, "class", "ss-mt__status-pill ss-mt__status-pill--" + StatusKey(row.Status));
            cardBuilder.AddAttribute(141, "b-z6xvnkvq2m");
            cardBuilder.AddMarkupContent(142, "<span class=\"ss-mt__status-dot\" b-z6xvnkvq2m></span>\n                        ");
            cardBuilder.AddContent(143, StatusLabel(row.Status));
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(144, "\n                ");
            cardBuilder.OpenElement(145, "div");
            cardBuilder.AddAttribute(146, "class", "ss-mt__card-footer");
            cardBuilder.AddAttribute(147, "b-z6xvnkvq2m");
            cardBuilder.OpenElement(148, "span");
            cardBuilder.AddAttribute(149, "class", "ss-mt__muted");
            cardBuilder.AddAttribute(150, "b-z6xvnkvq2m");
            cardBuilder.AddContent(151, "Last login: ");
            // Appended after the fixed prefix, giving text such as "Last login: 3d ago" or "Last
            // login: Never".
            cardBuilder.AddContent(152, FormatDate(row.LastLoginAt));
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(153, "\n                    ");
            cardBuilder.OpenComponent<RadzenStack>(154);
            cardBuilder.AddComponentParameter(155, "Orientation", Orientation.Horizontal);
            cardBuilder.AddComponentParameter(156, "Gap", "0.25rem");
            cardBuilder.AddAttribute(157, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<RadzenButton>(158);
                stackBuilder.AddComponentParameter(159, "Icon", "manage_accounts");
                stackBuilder.AddComponentParameter(160, "ButtonStyle", ButtonStyle.Light);
                stackBuilder.AddComponentParameter(161, "Size", ButtonSize.Small);
                stackBuilder.AddComponentParameter(162, "title", "Change role");
                // These card buttons call the same handlers as the grid buttons, so the host sees
                // one event per action whichever layout was clicked.
                stackBuilder.AddComponentParameter(163, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeChangeRole(row)));
                stackBuilder.CloseComponent();
                stackBuilder.AddMarkupContent(164, "\n                        ");
                stackBuilder.OpenComponent<RadzenButton>(165);
                stackBuilder.AddComponentParameter(166, "Icon", "person_remove");
                stackBuilder.AddComponentParameter(167, "ButtonStyle", ButtonStyle.Light);
                stackBuilder.AddComponentParameter(168, "Size", ButtonSize.Small);
                stackBuilder.AddComponentParameter(169, "title", "Remove member");
                stackBuilder.AddComponentParameter(170, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeRemove(row)));
                stackBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
        }));
        // The card view has no headers, so its sort bar reorders the rows here.
        builder.AddComponentParameter(171, "OnSortChanged", EventCallback.Factory.Create<SsSortChangedArgs>(this, HandleSortChanged));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// May be null; SortedItems then passes null to the list unchanged.
    /// </summary>
    [Parameter]
    public IEnumerable<MembershipRowVm>? Items { get; set; }

    /// <summary>
    /// Passed straight through to SsAdaptiveList.
    /// </summary>
    [Parameter]
    public bool IsLoading { get; set; }

    /// <summary>
    /// Raised with the clicked row; when the host binds nothing, the default EventCallback invokes
    /// nothing and the click has no effect.
    /// </summary>
    [Parameter]
    public EventCallback<MembershipRowVm> OnChangeRole { get; set; }

    /// <summary>
    /// Raised with the clicked row from either layout; this component does not remove the row
    /// itself, so the host must update Items.
    /// </summary>
    [Parameter]
    public EventCallback<MembershipRowVm> OnRemove { get; set; }

    /// <summary>
    /// Shown by SsAdaptiveList when there are no rows, unless the host supplies its own text.
    /// </summary>
    [Parameter]
    public string EmptyMessage { get; set; } = "No members yet";

    /// <summary>
    /// Thin wrappers so the render lambdas can return the host callback's task for a given row.
    /// </summary>
    private Task InvokeChangeRole(MembershipRowVm row) => OnChangeRole.InvokeAsync(row);
    private Task InvokeRemove(MembershipRowVm row) => OnRemove.InvokeAsync(row);

    // The card sort: null until one is chosen, so the rows keep the order the host gave them.
    private string? _sortKey;
    /// <summary>
    /// Read only once _sortKey is set, and HandleSortChanged always sets both together, so the
    /// starting value does not matter.
    /// </summary>
    private bool _sortAscending = true;

    /// <summary>
    /// Only stores the choice; the reorder happens on the re-render that follows the callback, when
    /// SortedItems is read again.
    /// </summary>
    private void HandleSortChanged(SsSortChangedArgs args)
    {
        _sortKey = args.SortBy;
        _sortAscending = args.Ascending;
    }

    /// <summary>
    /// With null Items or no key chosen, Items passes through in host order. Otherwise the key
    /// picks a sort field, and any key not listed falls to the name sort. Status sorts by the
    /// enum's value order, and for last login a null sorts before every date when ascending, so
    /// "Never" rows come first.
    /// </summary>
    private IEnumerable<MembershipRowVm>? SortedItems => Items is null || _sortKey is null ? Items : _sortKey switch
    {
        "role" => Order(r => r.Role),
        "status" => Order(r => r.Status),
        "lastLogin" => Order(r => r.LastLoginAt),
        // "name" orders by the name shown, which is the email when there is no display name.
        _ => Order(r => string.IsNullOrEmpty(r.DisplayName) ? r.Email : r.DisplayName),
    };

    /// <summary>
    /// The result is a deferred LINQ query over Items, sorted again each time it is enumerated; the
    /// null-forgiving operator relies on SortedItems having already ruled out null Items.
    /// </summary>
    private IEnumerable<MembershipRowVm> Order<TKey>(Func<MembershipRowVm, TKey> key)
        => _sortAscending ? Items!.OrderBy(key) : Items!.OrderByDescending(key);

    /// <summary>
    /// Uses the display name, or the email when the name is null or whitespace, and splits it on
    /// spaces, dots, underscores, hyphens and the at sign. Two or more pieces give the first
    /// letters of the first two: "Ana Lopez" gives "AL". One piece gives up to its first two
    /// letters: "maria" gives "MA" and "x" gives "X".
    /// </summary>
    private static string GetInitials(MembershipRowVm row)
    {
        var source = !string.IsNullOrWhiteSpace(row.DisplayName) ? row.DisplayName : row.Email;
        // When both the name and the email are null or blank, a question mark is shown.
        if (string.IsNullOrWhiteSpace(source))
            return "?";

        var parts = source.Split([' ', '.', '_', '-', '@'], StringSplitOptions.RemoveEmptyEntries);
        // Every character is a separator, as in "--", so the first raw character is shown instead.
        if (parts.Length == 0)
            return source[0].ToString().ToUpperInvariant();
        if (parts.Length == 1)
            return parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant();
        return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// Maps each status to its CSS modifier; values outside the three listed reuse the active
    /// style.
    /// </summary>
    private static string StatusKey(SsMembershipStatus s) => s switch
    {
        SsMembershipStatus.Active => "active",
        SsMembershipStatus.Invited => "invited",
        SsMembershipStatus.Suspended => "suspended",
        _ => "active"
    };

    /// <summary>
    /// Values outside the three listed show their enum name, so a new status still has readable
    /// text.
    /// </summary>
    private static string StatusLabel(SsMembershipStatus s) => s switch
    {
        SsMembershipStatus.Active => "Active",
        SsMembershipStatus.Invited => "Invited",
        SsMembershipStatus.Suspended => "Suspended",
        _ => s.ToString()
    };

    /// <summary>
    /// Both sides are compared in UTC; a value of unspecified kind is treated as local time by
    /// ToUniversalTime. A login 90 minutes ago gives TotalHours 1.5, which fails the hour test but
    /// passes the day test, giving "1h ago". One 45 days ago returns its local date as yyyy-MM-dd.
    /// </summary>
    private static string FormatDate(DateTime? d)
    {
        if (d == null) return "Never";
        var diff = DateTime.UtcNow - d.Value.ToUniversalTime();
        // A future time gives a negative difference, which also lands here as "just now".
        if (diff.TotalMinutes < 1) return "just now";
        if (diff.TotalHours < 1) return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalDays < 1) return $"{(int)diff.TotalHours}h ago";
        // Each unit is truncated, not rounded, so 47 hours shows as "1d ago".
        if (diff.TotalDays < 30) return $"{(int)diff.TotalDays}d ago";
        return d.Value.ToLocalTime().ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// These are the sort choices SsAdaptiveList offers for the card view, which has no column
    /// headers. SsAdaptiveList reports the chosen Value key, such as "lastLogin", and
    /// HandleSortChanged orders the rows by it.
    /// </summary>
    private readonly List<SsSortOption> _sortOptions =
    [
        new() { Label = "Name",       Value = "name"      },
        new() { Label = "Role",       Value = "role"      },
        new() { Label = "Status",     Value = "status"    },
        new() { Label = "Last login", Value = "lastLogin" },
    ];
}
