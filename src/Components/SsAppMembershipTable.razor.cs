using Microsoft.AspNetCore.Components;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

public class SsAppMembershipTable : Microsoft.AspNetCore.Components.ComponentBase
{
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ss-mt");
        // This attribute is the scope marker for the component's own CSS. Every element this
        // component writes carries the same marker so the scoped styles match. Child components do
        // not get it unless they use ::deep.
        __builder.AddAttribute(2, "b-z6xvnkvq2m");
        // SsAdaptiveList switches between the GridView fragment and CardTemplate. It handles the
        // empty and loading states, using EmptyMessage and the "group_off" icon.
        __builder.OpenComponent<global::MelnoLia.Controls.Components.SsAdaptiveList<global::MelnoLia.Controls.Models.MembershipRowVm>>(3);
        __builder.AddComponentParameter(4, "Items", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::MelnoLia.Controls.Models.MembershipRowVm>?>(SortedItems));
        __builder.AddComponentParameter(5, "IsLoading", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsLoading));
        __builder.AddComponentParameter(6, "EmptyMessage", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(EmptyMessage));
        __builder.AddComponentParameter(7, "EmptyIcon", (object)"group_off");
        __builder.AddComponentParameter(8, "SortOptions", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::MelnoLia.Controls.Models.SsSortOption>>(_sortOptions));
        // The grid gets the rows that SsAdaptiveList hands over, not Items directly. The grid does
        // its own sorting and paging on those rows, showing 20 rows per page.
        __builder.AddAttribute(9, "GridView", (global::Microsoft.AspNetCore.Components.RenderFragment<global::System.Collections.Generic.IEnumerable<global::MelnoLia.Controls.Models.MembershipRowVm>>)((rows) => (__builder2) =>
        {
            __builder2.OpenComponent<global::Radzen.Blazor.RadzenDataGrid<global::MelnoLia.Controls.Models.MembershipRowVm>>(10);
            __builder2.AddComponentParameter(11, "Data", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::MelnoLia.Controls.Models.MembershipRowVm>>(rows));
            __builder2.AddComponentParameter(12, "AllowSorting", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder2.AddComponentParameter(13, "AllowFiltering", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
            __builder2.AddComponentParameter(14, "AllowPaging", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder2.AddComponentParameter(15, "PageSize", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(20));
            __builder2.AddComponentParameter(16, "Density", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Density>(global::Radzen.Density.Compact));
            __builder2.AddComponentParameter(17, "class", (object)"ss-mt__grid");
            __builder2.AddAttribute(18, "Columns", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<global::MelnoLia.Controls.Models.MembershipRowVm>>(19);
                __builder3.AddComponentParameter(20, "Title", (object)"User");
                // Property names the MembershipRowVm member that the grid sorts on. The Template
                // only controls what is displayed, so this column sorts by DisplayName, not by the
                // text shown.
                __builder3.AddComponentParameter(21, "Property", (object)"DisplayName");
                __builder3.AddComponentParameter(22, "Width", (object)"280px");
                __builder3.AddAttribute(23, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder4) =>
                {
                    __builder4.OpenElement(24, "div");
                    __builder4.AddAttribute(25, "class", "ss-mt__user-cell");
                    __builder4.AddAttribute(26, "b-z6xvnkvq2m");
                    if (!string.IsNullOrEmpty(row.AvatarUrl))
                    {
                        __builder4.OpenElement(27, "img");
                        __builder4.AddAttribute(28, "src", row.AvatarUrl);
                        // The alt text falls back to Email only when DisplayName is null. An empty
                        // DisplayName gives an empty alt, unlike the shown name just below, which
                        // also falls back when the name is empty.
                        __builder4.AddAttribute(29, "alt", row.DisplayName ?? row.Email);
                        __builder4.AddAttribute(30, "class", "ss-mt__avatar");
                        __builder4.AddAttribute(31, "b-z6xvnkvq2m");
                        __builder4.CloseElement();
                    }
                    else
                    {
                        __builder4.OpenElement(32, "div");
                        __builder4.AddAttribute(33, "class", "ss-mt__avatar ss-mt__avatar--initials");
                        __builder4.AddAttribute(34, "b-z6xvnkvq2m");
                        __builder4.AddContent(35, GetInitials(row));
                        __builder4.CloseElement();
                    }

                    __builder4.OpenElement(36, "div");
                    __builder4.AddAttribute(37, "class", "ss-mt__user-info");
                    __builder4.AddAttribute(38, "b-z6xvnkvq2m");
                    __builder4.OpenElement(39, "span");
                    __builder4.AddAttribute(40, "class", "ss-mt__user-name");
                    __builder4.AddAttribute(41, "b-z6xvnkvq2m");
                    // When there is no display name, the email takes the name slot. The separate
                    // email line below is then left out so the address is not shown twice.
                    __builder4.AddContent(42, string.IsNullOrEmpty(row.DisplayName) ? row.Email : row.DisplayName);
                    __builder4.CloseElement();
                    if (!string.IsNullOrEmpty(row.DisplayName))
                    {
                        __builder4.OpenElement(43, "span");
                        __builder4.AddAttribute(44, "class", "ss-mt__user-email");
                        __builder4.AddAttribute(45, "b-z6xvnkvq2m");
                        __builder4.AddContent(46, row.Email);
                        __builder4.CloseElement();
                    }
                    __builder4.CloseElement();
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(47, "\n\n                    ");
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<global::MelnoLia.Controls.Models.MembershipRowVm>>(48);
                __builder3.AddComponentParameter(49, "Title", (object)"Role");
                __builder3.AddComponentParameter(50, "Property", (object)"Role");
                __builder3.AddComponentParameter(51, "Width", (object)"140px");
                __builder3.AddAttribute(52, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder4) =>
                {
                    __builder4.OpenElement(53, "span");
                    // The role is lower-cased to make the pill's modifier class, for example
                    // "Admin" becomes "ss-mt__role-pill--admin". The style sheet must use the
                    // lower-case form. A Role of null would throw here. The same rule applies in
                    // the card view.
                    __builder4.AddAttribute(54, "class", "ss-mt__role-pill ss-mt__role-pill--" + row.Role.ToLowerInvariant());
                    __builder4.AddAttribute(55, "b-z6xvnkvq2m");
                    __builder4.AddContent(56, row.Role);
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(57, "\n\n                    ");
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<global::MelnoLia.Controls.Models.MembershipRowVm>>(58);
                __builder3.AddComponentParameter(59, "Title", (object)"Status");
                __builder3.AddComponentParameter(60, "Property", (object)"Status");
                __builder3.AddComponentParameter(61, "Width", (object)"130px");
                __builder3.AddAttribute(62, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder4) =>
                {
                    __builder4.OpenElement(63, "span");
                    __builder4.AddAttribute(64, "class", "ss-mt__status-pill ss-mt__status-pill--" + StatusKey(row.Status));
                    __builder4.AddAttribute(65, "b-z6xvnkvq2m");
                    __builder4.AddMarkupContent(66, "<span class=\"ss-mt__status-dot\" b-z6xvnkvq2m></span>\n                                ");
                    __builder4.AddContent(67, StatusLabel(row.Status));
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(68, "\n\n                    ");
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<global::MelnoLia.Controls.Models.MembershipRowVm>>(69);
                __builder3.AddComponentParameter(70, "Title", (object)"Last login");
                // This column sorts on the raw LastLoginAt value, not on the relative text such as
                // "3d ago".
                __builder3.AddComponentParameter(71, "Property", (object)"LastLoginAt");
                __builder3.AddComponentParameter(72, "Width", (object)"160px");
                __builder3.AddAttribute(73, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder4) =>
                {
                    __builder4.OpenElement(74, "span");
                    __builder4.AddAttribute(75, "class", "ss-mt__muted");
                    __builder4.AddAttribute(76, "b-z6xvnkvq2m");
                    __builder4.AddContent(77, FormatDate(row.LastLoginAt));
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(78, "\n\n                    ");
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<global::MelnoLia.Controls.Models.MembershipRowVm>>(79);
                // This is the actions column. It has no Property, so sorting and filtering are
                // turned off.
                __builder3.AddComponentParameter(80, "Title", (object)"");
                __builder3.AddComponentParameter(81, "Width", (object)"120px");
                __builder3.AddComponentParameter(82, "Sortable", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                __builder3.AddComponentParameter(83, "Filterable", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                __builder3.AddAttribute(84, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder4) =>
                {
                    __builder4.OpenComponent<global::Radzen.Blazor.RadzenStack>(85);
                    __builder4.AddComponentParameter(86, "Orientation", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Orientation>(global::Radzen.Orientation.Horizontal));
                    __builder4.AddComponentParameter(87, "Gap", (object)"0.25rem");
                    __builder4.AddComponentParameter(88, "JustifyContent", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.JustifyContent>(global::Radzen.JustifyContent.End));
                    __builder4.AddAttribute(89, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<global::Radzen.Blazor.RadzenButton>(90);
                        __builder5.AddComponentParameter(91, "Icon", (object)"manage_accounts");
                        __builder5.AddComponentParameter(92, "ButtonStyle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                        __builder5.AddComponentParameter(93, "Size", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonSize>(global::Radzen.ButtonSize.Small));
                        __builder5.AddComponentParameter(94, "title", (object)"Change role");
                        // The lambda captures this row, so the callback reports the member that
                        // was clicked. InvokeChangeRole passes the row to OnChangeRole. If the
                        // parent has not set a delegate, invoking it does nothing.
                        __builder5.AddComponentParameter(95, "Click", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => InvokeChangeRole(row))));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(96, "\n                                ");
                        __builder5.OpenComponent<global::Radzen.Blazor.RadzenButton>(97);
                        __builder5.AddComponentParameter(98, "Icon", (object)"person_remove");
                        __builder5.AddComponentParameter(99, "ButtonStyle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                        __builder5.AddComponentParameter(100, "Size", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonSize>(global::Radzen.ButtonSize.Small));
                        __builder5.AddComponentParameter(101, "title", (object)"Remove member");
                        __builder5.AddComponentParameter(102, "Click", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => InvokeRemove(row))));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        // The card view has the same content as the grid row: avatar, name or email, role, status,
        // last login and the same two actions. A change to one layout usually needs the same
        // change in the other.
        __builder.AddAttribute(103, "CardTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<global::MelnoLia.Controls.Models.MembershipRowVm>)((row) => (__builder2) =>
        {
            __builder2.OpenElement(104, "div");
            __builder2.AddAttribute(105, "class", "ss-mt__card");
            __builder2.AddAttribute(106, "b-z6xvnkvq2m");
            __builder2.OpenElement(107, "div");
            __builder2.AddAttribute(108, "class", "ss-mt__card-head");
            __builder2.AddAttribute(109, "b-z6xvnkvq2m");
            if (!string.IsNullOrEmpty(row.AvatarUrl))
            {
                __builder2.OpenElement(110, "img");
                __builder2.AddAttribute(111, "src", row.AvatarUrl);
                __builder2.AddAttribute(112, "alt", row.DisplayName ?? row.Email);
                // The "--lg" modifier makes the card avatar larger than the grid one. It is added
                // to both the image and the initials fallback.
                __builder2.AddAttribute(113, "class", "ss-mt__avatar ss-mt__avatar--lg");
                __builder2.AddAttribute(114, "b-z6xvnkvq2m");
                __builder2.CloseElement();
            }
            else
            {
                __builder2.OpenElement(115, "div");
                __builder2.AddAttribute(116, "class", "ss-mt__avatar ss-mt__avatar--lg ss-mt__avatar--initials");
                __builder2.AddAttribute(117, "b-z6xvnkvq2m");
                __builder2.AddContent(118, GetInitials(row));
                __builder2.CloseElement();
            }

            __builder2.OpenElement(119, "div");
            __builder2.AddAttribute(120, "class", "ss-mt__card-info");
            __builder2.AddAttribute(121, "b-z6xvnkvq2m");
            __builder2.OpenElement(122, "span");
            __builder2.AddAttribute(123, "class", "ss-mt__user-name");
            __builder2.AddAttribute(124, "b-z6xvnkvq2m");
            __builder2.AddContent(125, string.IsNullOrEmpty(row.DisplayName) ? row.Email : row.DisplayName);
            __builder2.CloseElement();
            if (!string.IsNullOrEmpty(row.DisplayName))
            {
                __builder2.OpenElement(126, "span");
                __builder2.AddAttribute(127, "class", "ss-mt__user-email");
                __builder2.AddAttribute(128, "b-z6xvnkvq2m");
                __builder2.AddContent(129, row.Email);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(130, "\n                ");
            __builder2.OpenElement(131, "div");
            __builder2.AddAttribute(132, "class", "ss-mt__card-meta");
            __builder2.AddAttribute(133, "b-z6xvnkvq2m");
            __builder2.OpenElement(134, "span");
            __builder2.AddAttribute(135, "class", "ss-mt__role-pill ss-mt__role-pill--" + row.Role.ToLowerInvariant());
            __builder2.AddAttribute(136, "b-z6xvnkvq2m");
            __builder2.AddContent(137, row.Role);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(138, "\n                    ");
            __builder2.OpenElement(139, "span");
            __builder2.AddAttribute(140, "class", "ss-mt__status-pill ss-mt__status-pill--" + StatusKey(row.Status));
            __builder2.AddAttribute(141, "b-z6xvnkvq2m");
            __builder2.AddMarkupContent(142, "<span class=\"ss-mt__status-dot\" b-z6xvnkvq2m></span>\n                        ");
            __builder2.AddContent(143, StatusLabel(row.Status));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(144, "\n                ");
            __builder2.OpenElement(145, "div");
            __builder2.AddAttribute(146, "class", "ss-mt__card-footer");
            __builder2.AddAttribute(147, "b-z6xvnkvq2m");
            __builder2.OpenElement(148, "span");
            __builder2.AddAttribute(149, "class", "ss-mt__muted");
            __builder2.AddAttribute(150, "b-z6xvnkvq2m");
            // A literal string passed to AddContent is written as text, not as markup.
            __builder2.AddContent(151, "Last login: ");
            __builder2.AddContent(152, FormatDate(row.LastLoginAt));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(153, "\n                    ");
            __builder2.OpenComponent<global::Radzen.Blazor.RadzenStack>(154);
            __builder2.AddComponentParameter(155, "Orientation", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Orientation>(global::Radzen.Orientation.Horizontal));
            __builder2.AddComponentParameter(156, "Gap", (object)"0.25rem");
            __builder2.AddAttribute(157, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenButton>(158);
                __builder3.AddComponentParameter(159, "Icon", (object)"manage_accounts");
                __builder3.AddComponentParameter(160, "ButtonStyle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                __builder3.AddComponentParameter(161, "Size", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonSize>(global::Radzen.ButtonSize.Small));
                __builder3.AddComponentParameter(162, "title", (object)"Change role");
                __builder3.AddComponentParameter(163, "Click", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => InvokeChangeRole(row))));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(164, "\n                        ");
                __builder3.OpenComponent<global::Radzen.Blazor.RadzenButton>(165);
                __builder3.AddComponentParameter(166, "Icon", (object)"person_remove");
                __builder3.AddComponentParameter(167, "ButtonStyle", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                __builder3.AddComponentParameter(168, "Size", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonSize>(global::Radzen.ButtonSize.Small));
                __builder3.AddComponentParameter(169, "title", (object)"Remove member");
                __builder3.AddComponentParameter(170, "Click", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => InvokeRemove(row))));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        // The card view has no headers, so its sort bar reorders the rows here.
        __builder.AddComponentParameter(171, "OnSortChanged", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::MelnoLia.Controls.Models.SsSortChangedArgs>(this, HandleSortChanged));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    [Parameter]
    public IEnumerable<MembershipRowVm>? Items { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public EventCallback<MembershipRowVm> OnChangeRole { get; set; }

    [Parameter]
    public EventCallback<MembershipRowVm> OnRemove { get; set; }

    /// <summary>
    /// Shown by SsAdaptiveList when there are no members. A parent can replace it.
    /// </summary>
    [Parameter]
    public string EmptyMessage { get; set; } = "No members yet";

    /// <summary>
    /// Both handlers forward the row unchanged. The parent decides what a role change or a removal
    /// does.
    /// </summary>
    private Task InvokeChangeRole(MembershipRowVm row) => OnChangeRole.InvokeAsync(row);
    private Task InvokeRemove(MembershipRowVm row) => OnRemove.InvokeAsync(row);

    // The card sort: null until one is chosen, so the rows keep the order the host gave them.
    private string? _sortKey;
    private bool _sortAscending = true;

    private void HandleSortChanged(SsSortChangedArgs args)
    {
        _sortKey = args.SortBy;
        _sortAscending = args.Ascending;
    }

    private IEnumerable<MembershipRowVm>? SortedItems => Items is null || _sortKey is null ? Items : _sortKey switch
    {
        "role" => Order(r => r.Role),
        "status" => Order(r => r.Status),
        "lastLogin" => Order(r => r.LastLoginAt),
        // "name" orders by the name shown, which is the email when there is no display name.
        _ => Order(r => string.IsNullOrEmpty(r.DisplayName) ? r.Email : r.DisplayName),
    };

    private IEnumerable<MembershipRowVm> Order<TKey>(Func<MembershipRowVm, TKey> key)
        => _sortAscending ? Items!.OrderBy(key) : Items!.OrderByDescending(key);

    private static string GetInitials(MembershipRowVm row)
    {
        var source = !string.IsNullOrWhiteSpace(row.DisplayName) ? row.DisplayName : row.Email;
        if (string.IsNullOrWhiteSpace(source))
            return "?";

        var parts = source.Split([' ', '.', '_', '-', '@'], StringSplitOptions.RemoveEmptyEntries);
        // The split returns no parts only when source holds nothing but separator characters, for
        // example "@.-". Then the first character of source is shown as it stands.
        if (parts.Length == 0)
            return source[0].ToString().ToUpperInvariant();
        // A single part such as "admin" gives its first two letters, "AD". Math.Min keeps a
        // one-letter part like "x" from slicing past its end.
        if (parts.Length == 1)
            return parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant();
        return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// StatusKey is put on the end of a CSS modifier class. Any value not listed falls back to
    /// "active", so it still gets a styled pill, while StatusLabel shows its real name.
    /// </summary>
    private static string StatusKey(SsMembershipStatus s) => s switch
    {
        SsMembershipStatus.Active => "active",
        SsMembershipStatus.Invited => "invited",
        SsMembershipStatus.Suspended => "suspended",
        _ => "active"
    };

    /// <summary>
    /// Any value not listed shows its enum name, so a newly added status still appears in the text
    /// before it is given a label here.
    /// </summary>
    private static string StatusLabel(SsMembershipStatus s) => s switch
    {
        SsMembershipStatus.Active => "Active",
        SsMembershipStatus.Invited => "Invited",
        SsMembershipStatus.Suspended => "Suspended",
        _ => s.ToString()
    };

    private static string FormatDate(DateTime? d)
    {
        if (d == null) return "Never";
        // Both sides are in UTC, so the difference is the same whatever time zone the server runs
        // in. If the value's Kind is Unspecified, ToUniversalTime treats it as local time. A time
        // in the future gives a negative difference, which passes the first check and shows "just
        // now".
        var diff = DateTime.UtcNow - d.Value.ToUniversalTime();
        // The checks go from the smallest unit to the largest, and each value is cut off, not
        // rounded. For example, 59.9 minutes shows "59m ago", 90 minutes shows "1h ago", 47 hours
        // shows "1d ago", and 29.9 days shows "29d ago".
        if (diff.TotalMinutes < 1) return "just now";
        if (diff.TotalHours < 1) return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalDays < 1) return $"{(int)diff.TotalHours}h ago";
        if (diff.TotalDays < 30) return $"{(int)diff.TotalDays}d ago";
        // At 30 days or more the text switches to a fixed date in local time. The format string is
        // given explicitly, so the output does not change with culture.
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
