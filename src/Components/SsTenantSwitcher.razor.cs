/*
 * Shows the caller's app memberships as a dropdown behind a trigger button and reports a pick
 * through OnSwitch. OnParametersSet copies the memberships and chooses which one the trigger
 * displays. The _open flag, flipped by the trigger, the backdrop and a selection, decides whether
 * the backdrop and list are rendered. Selecting an item closes the list and raises OnSwitch unless
 * the id equals ActiveAppId; the component never changes ActiveAppId itself, so the host must pass
 * the new value back for the trigger to follow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Control tenant switcher. Dropdown lists every app the
/// caller has a membership in; selecting a different app fires
/// <see cref="OnSwitch"/> so the host can switch to the picked app.
///
/// Sidebar-top rendering is a host concern — headers differ across
/// dashboards, so placement belongs to the caller. The component renders
/// just the trigger pill + the dropdown.
/// </summary>
public class SsTenantSwitcher : ComponentBase
{
    /// <summary>
    /// Stamped as a valueless attribute on every emitted element, including raw markup strings and
    /// the icon fragment.
    /// </summary>
    private const string Scope = "b-nmx0clcyag";

    /// <summary>Memberships to render, already loaded by the host.</summary>
    [Parameter] public IEnumerable<AppMembershipVm>? Memberships { get; set; }

    /// <summary>Currently-active app, or <c>null</c> if the session has none selected.</summary>
    [Parameter] public Guid? ActiveAppId { get; set; }

    /// <summary>Fires when the operator picks a different app.</summary>
    [Parameter] public EventCallback<Guid> OnSwitch { get; set; }

    /// <summary>
    /// _active is what the trigger shows; _open is local UI state, not a parameter, so it survives
    /// parameter updates.
    /// </summary>
    private List<AppMembershipVm> _memberships = new();
    private AppMembershipVm? _active;
    private bool _open;

    protected override void OnParametersSet()
    {
        _memberships = Memberships?.ToList() ?? new List<AppMembershipVm>();
        // Fallback chain: the membership whose AppId equals ActiveAppId, else the first flagged
        // IsActive, else the first in the list, else null when there are none. For example, with
        // ActiveAppId null and memberships A (IsActive false) and B (IsActive true), the trigger
        // shows B.
        _active = _memberships.FirstOrDefault(m => ActiveAppId.HasValue && m.AppId == ActiveAppId.Value)
                  ?? _memberships.FirstOrDefault(m => m.IsActive)
                  ?? _memberships.FirstOrDefault();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-tsw");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "ss-tsw__trigger " + (_open ? "is-open" : ""));
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // Stops the click from bubbling to ancestors, so a parent click handler does not also fire
        // when the trigger toggles the list.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "type", "button");
        // With no memberships the trigger is disabled, so the list's empty-state branch below is
        // only reached if the list was opened before the memberships became empty.
        builder.AddAttribute(8, "disabled", _memberships.Count == 0);
        builder.AddAttribute(9, Scope);
        // _active is null only when there are no memberships; then a generic icon and a prompt
        // replace the app name and role.
        if (_active is not null)
        {
            builder.AddContent(10, AppIcon(_active.AppIcon, "ss-tsw__icon", 20));
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ss-tsw__trigger-text");
            builder.AddAttribute(13, Scope);
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "ss-tsw__trigger-app");
            builder.AddAttribute(16, Scope);
            builder.AddContent(17, _active.AppName);
            builder.CloseElement();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "ss-tsw__trigger-role");
            builder.AddAttribute(20, Scope);
            builder.AddContent(21, _active.Role);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(22,
                $"<span class=\"material-icons ss-tsw__icon\" style=\"font-size:20px;\" {Scope}>apps</span>");
            builder.AddMarkupContent(23,
                $"<span class=\"ss-tsw__trigger-app\" {Scope}>Select workspace</span>");
        }
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "material-icons ss-tsw__chev");
        builder.AddAttribute(26, Scope);
        builder.AddContent(27, _open ? "expand_less" : "expand_more");
        builder.CloseElement();
        builder.CloseElement(); // trigger

        if (_open)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "ss-tsw__backdrop");
            // The backdrop exists only while open; a click on it closes the list without selecting
            // anything.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(31, Scope);
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "ss-tsw__dropdown");
            builder.AddAttribute(34, Scope);
            builder.AddMarkupContent(35, $"<div class=\"ss-tsw__dropdown-header\" {Scope}>Workspaces</div>");
            if (_memberships.Count == 0)
            {
                builder.AddMarkupContent(36, $"<div class=\"ss-tsw__empty\" {Scope}>No memberships yet.</div>");
            }
            else
            {
                foreach (var membership in _memberships)
                {
                    // An item is marked when it matches ActiveAppId or carries IsActive, so more
                    // than one item can be marked and the mark need not agree with the single
                    // membership the trigger shows.
                    var isActive = ActiveAppId == membership.AppId || membership.IsActive;

                    builder.OpenElement(37, "button");
                    builder.AddAttribute(38, "type", "button");
                    builder.AddAttribute(39, "class", "ss-tsw__item " + (isActive ? "is-active" : ""));
                    // Each handler captures its own membership's AppId.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelect(membership.AppId)));
                    builder.AddAttribute(41, Scope);
                    builder.AddContent(42, AppIcon(membership.AppIcon, "ss-tsw__icon", 22));

                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "ss-tsw__item-text");
                    builder.AddAttribute(45, Scope);
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "ss-tsw__item-app");
                    builder.AddAttribute(48, Scope);
                    builder.AddContent(49, membership.AppName);
                    builder.CloseElement();
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "ss-tsw__item-role");
                    builder.AddAttribute(52, Scope);
                    builder.AddContent(53, membership.Role);
                    builder.CloseElement();
                    builder.CloseElement();

                    if (isActive)
                    {
                        builder.AddMarkupContent(54, $"<span class=\"material-icons ss-tsw__check\" {Scope}>check</span>");
                    }
                    builder.CloseElement(); // item
                }
            }
            builder.CloseElement(); // dropdown
        }

        builder.CloseElement();
    }

    private void Toggle() => _open = !_open;
    private void Close() => _open = false;

    private async Task HandleSelect(Guid appId)
    {
        // The list closes before the check, so picking the current app just dismisses it.
        _open = false;
        // The comparison is against ActiveAppId, not the trigger's fallback choice; when
        // ActiveAppId is null every pick, including the app shown in the trigger, raises OnSwitch.
        if (ActiveAppId == appId) return;  // already on this app
        await OnSwitch.InvokeAsync(appId);
    }

    /// <summary>
    /// Renders an app icon: absolute/relative URLs become an <c>img</c>,
    /// anything else is treated as a Material icon name (default "apps").
    /// </summary>
    private RenderFragment AppIcon(string? icon, string cssClass, int size) => iconBuilder =>
    {
        if (!string.IsNullOrEmpty(icon)
            && (icon.StartsWith("http", StringComparison.OrdinalIgnoreCase) || icon.StartsWith("/")))
        {
            iconBuilder.OpenElement(0, "img");
            iconBuilder.AddAttribute(1, "src", icon);
            iconBuilder.AddAttribute(2, "class", cssClass + " ss-tsw__icon--img");
            iconBuilder.AddAttribute(3, "alt", "");
            // Size sets both width and height for images, but font-size for icon glyphs.
            iconBuilder.AddAttribute(4, "style", $"width:{size}px;height:{size}px;");
            iconBuilder.AddAttribute(4, Scope);
            iconBuilder.CloseElement();
            return;
        }

        // A null or empty icon falls back to the apps glyph.
        var name = string.IsNullOrEmpty(icon) ? "apps" : icon;
        iconBuilder.OpenElement(5, "span");
        iconBuilder.AddAttribute(6, "class", "material-icons " + cssClass);
        iconBuilder.AddAttribute(7, "style", $"font-size:{size}px;");
        iconBuilder.AddAttribute(7, Scope);
        iconBuilder.AddContent(8, name);
        iconBuilder.CloseElement();
    };
}
