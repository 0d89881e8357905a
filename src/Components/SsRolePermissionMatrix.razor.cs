/*
 * Renders an editable grid of role-by-permission grants, read from a caller-owned dictionary keyed
 * by (role, permission key). Parameters are copied into private lists on each parameter set. Every
 * render then emits the same data twice: a table with roles as rows and permissions as columns,
 * and a stack of per-role cards. Checkboxes in both layouts read their state through IsGranted and
 * report flips through HandleChange, which only raises OnChange. The component never writes to
 * Matrix, so the host must update it for the new state to show on the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Permission-per-role matrix editor. Renders roles as rows and
/// permissions as columns, each cell a checkbox bound into a supplied
/// <c>Matrix</c> dictionary keyed by <c>(role, permission)</c>.
///
/// Grouped permissions are shown with their <see cref="PermissionDefinitionVm.Group"/>
/// as a prefix on the column header so operators can tell them apart at a
/// glance without the matrix sprouting a second header row.
/// </summary>
public class SsRolePermissionMatrix : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on every element this component emits, including those inside
    /// raw markup strings, so all of them carry the same marker; new elements should get it too.
    /// </summary>
    private const string Scope = "b-pnizu8g9bd";

    /// <summary>Role keys to render as rows. Defaults to the canonical roles.</summary>
    [Parameter] public IEnumerable<string>? Roles { get; set; }

    /// <summary>Permissions to render as columns.</summary>
    [Parameter] public IEnumerable<PermissionDefinitionVm>? Permissions { get; set; }

    /// <summary>Existing grants. Missing keys are treated as "not granted".</summary>
    [Parameter] public Dictionary<(string Role, string Permission), bool>? Matrix { get; set; }

    /// <summary>When true, every checkbox is disabled (read-only preview).</summary>
    [Parameter] public bool IsReadOnly { get; set; }

    /// <summary>
    /// Fires when an operator flips a checkbox. Host is responsible for
    /// patching the matrix + persisting (the control doesn't own the save
    /// call so caller's normal validation/error handling applies).
    /// </summary>
    [Parameter] public EventCallback<MatrixChangeVm> OnChange { get; set; }

    /// <summary>
    /// Snapshots of the Roles and Permissions parameters, rebuilt in OnParametersSet and iterated
    /// by both layouts.
    /// </summary>
    private List<string> _roles = new();
    private List<PermissionDefinitionVm> _permissions = new();

    protected override void OnParametersSet()
    {
        // A null Roles falls back to SsMembershipRoles.All, while an empty sequence is kept as
        // given and yields a table with a header row but no body rows.
        _roles = (Roles ?? Models.SsMembershipRoles.All).ToList();
        // A null Permissions becomes an empty list, which makes BuildRenderTree show the empty
        // state instead of the grid.
        _permissions = Permissions?.ToList() ?? new List<PermissionDefinitionVm>();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no permissions there is nothing to tick, so the empty-state markup is emitted and
        // the method returns before the wrapper div is opened; roles are not rendered at all in
        // this case.
        if (_permissions.Count == 0)
        {
            builder.AddMarkupContent(0,
                $"<div class=\"ss-rpm__empty\" {Scope}><span class=\"material-icons\" {Scope}>tune</span><p {Scope}>No permissions defined.</p></div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "ss-rpm");
        builder.AddAttribute(3, Scope);

        // Both layouts are written into the same wrapper on every render, each with its own
        // checkbox per (role, permission) pair; their sequence numbers sit in separate ranges
        // (10–52 and 100–135) so the two helpers never collide in the render tree.
        RenderTable(builder);
        RenderCards(builder);

        builder.CloseElement();
    }

    // Desktop layout: one table, roles down, permissions across.
    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ss-rpm__table-wrap");
        builder.AddAttribute(12, Scope);

        builder.OpenElement(13, "table");
        builder.AddAttribute(14, "class", "ss-rpm__table");
        builder.AddAttribute(15, Scope);

        builder.OpenElement(16, "thead");
        builder.AddAttribute(17, Scope);
        builder.OpenElement(18, "tr");
        builder.AddAttribute(19, Scope);
        builder.AddMarkupContent(20, $"<th class=\"ss-rpm__th-role\" {Scope}>Role</th>");
        // Elements produced inside loops reuse the same sequence numbers on each pass and carry no
        // keys, so the diff matches header cells, rows and cells by position and updates existing
        // elements in place when Roles or Permissions are reordered.
        foreach (var permission in _permissions)
        {
            builder.OpenElement(21, "th");
            builder.AddAttribute(22, "class", "ss-rpm__th-perm");
            builder.AddAttribute(23, "title", permission.Description);
            builder.AddAttribute(24, Scope);
            // The group span is only added when Group is non-empty, giving a two-part header such
            // as a Billing span above a Refund span; otherwise the column shows the label alone.
            if (!string.IsNullOrEmpty(permission.Group))
            {
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "ss-rpm__th-group");
                builder.AddAttribute(27, Scope);
                builder.AddContent(28, permission.Group);
                builder.CloseElement();
            }
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "ss-rpm__th-label");
            builder.AddAttribute(31, Scope);
            builder.AddContent(32, permission.Label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement(); // tr
        builder.CloseElement(); // thead

        builder.OpenElement(33, "tbody");
        builder.AddAttribute(34, Scope);
        foreach (var role in _roles)
        {
            builder.OpenElement(35, "tr");
            builder.AddAttribute(36, Scope);

            builder.OpenElement(37, "td");
            builder.AddAttribute(38, "class", "ss-rpm__td-role");
            builder.AddAttribute(39, Scope);
            builder.OpenElement(40, "span");
            // The lower-cased role name becomes a modifier class, so a role "Admin" gets
            // ss-rpm__role-pill--admin; the card layout builds the same class, so both pills share
            // styling per role.
            builder.AddAttribute(41, "class", "ss-rpm__role-pill ss-rpm__role-pill--" + role.ToLowerInvariant());
            builder.AddAttribute(42, Scope);
            builder.AddContent(43, role);
            builder.CloseElement();
            builder.CloseElement();

            foreach (var permission in _permissions)
            {
                builder.OpenElement(44, "td");
                builder.AddAttribute(45, "class", "ss-rpm__td-cell");
                builder.AddAttribute(46, Scope);
                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "type", "checkbox");
                // Checked state comes only from Matrix through IsGranted, so a box shows ticked
                // only when the dictionary holds true for this exact pair.
                builder.AddAttribute(49, "checked", IsGranted(role, permission.Key));
                builder.AddAttribute(50, "disabled", IsReadOnly);
                // Each handler closes over this iteration's role and permission. The checkbox
                // value arrives as a boolean; a null value is treated as false, meaning "not
                // granted".
                builder.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => HandleChange(role, permission.Key, (bool)(e.Value ?? false))));
                builder.AddAttribute(52, Scope);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement(); // tr
        }
        builder.CloseElement(); // tbody

        builder.CloseElement(); // table
        builder.CloseElement(); // table-wrap
    }

    // Narrow-screen layout: one card per role with a labelled checkbox per permission.
    private void RenderCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "ss-rpm__mobile");
        builder.AddAttribute(102, Scope);
        foreach (var role in _roles)
        {
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "ss-rpm__role-card");
            builder.AddAttribute(105, Scope);

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "ss-rpm__role-card-head");
            builder.AddAttribute(108, Scope);
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "class", "ss-rpm__role-pill ss-rpm__role-pill--" + role.ToLowerInvariant());
            builder.AddAttribute(111, Scope);
            builder.AddContent(112, role);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "ss-rpm__role-card-body");
            builder.AddAttribute(115, Scope);
            foreach (var permission in _permissions)
            {
                builder.OpenElement(116, "label");
                builder.AddAttribute(117, "class", "ss-rpm__perm-row");
                builder.AddAttribute(118, Scope);

                builder.OpenElement(119, "input");
                builder.AddAttribute(120, "type", "checkbox");
                builder.AddAttribute(121, "checked", IsGranted(role, permission.Key));
                builder.AddAttribute(122, "disabled", IsReadOnly);
                builder.AddAttribute(123, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => HandleChange(role, permission.Key, (bool)(e.Value ?? false))));
                builder.AddAttribute(124, Scope);
                builder.CloseElement();

                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "ss-rpm__perm-row-text");
                builder.AddAttribute(127, Scope);
                builder.OpenElement(128, "span");
                builder.AddAttribute(129, "class", "ss-rpm__perm-row-label");
                builder.AddAttribute(130, Scope);
                builder.AddContent(131, permission.Label);
                builder.CloseElement();
                // Descriptions appear as help text in the card layout but only as the title
                // tooltip in the table header; an empty one adds no help span.
                if (!string.IsNullOrEmpty(permission.Description))
                {
                    builder.OpenElement(132, "span");
                    builder.AddAttribute(133, "class", "ss-rpm__perm-row-help");
                    builder.AddAttribute(134, Scope);
                    builder.AddContent(135, permission.Description);
                    builder.CloseElement();
                }
                builder.CloseElement(); // perm-row-text

                builder.CloseElement(); // label
            }
            builder.CloseElement(); // role-card-body

            builder.CloseElement(); // role-card
        }
        builder.CloseElement(); // mobile
    }

    /// <summary>
    /// A null Matrix, an absent key or a stored false all count as not granted; lookups use the
    /// tuple key, so role and permission strings must match exactly as stored in the dictionary.
    /// </summary>
    private bool IsGranted(string role, string permission)
        => Matrix is not null && Matrix.TryGetValue((role, permission), out var v) && v;

    /// <summary>
    /// Raises OnChange with the pair and the box's new state and does nothing else; the host
    /// decides whether to patch Matrix and persist. If no handler is bound, InvokeAsync completes
    /// without effect.
    /// </summary>
    private async Task HandleChange(string role, string permissionKey, bool granted)
    {
        await OnChange.InvokeAsync(new MatrixChangeVm
        {
            Role          = role,
            PermissionKey = permissionKey,
            Granted       = granted
        });
    }
}
