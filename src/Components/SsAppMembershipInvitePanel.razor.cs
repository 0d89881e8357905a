using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Compact form to invite a user to an application scope. Collects an
/// email, a role, a subset of permission keys and an optional note,
/// binds through an <see cref="EditContext"/> for data-annotation
/// validation, and fires <see cref="OnInviteAsync"/> or <see cref="OnInvite"/>
/// on a valid submit.
/// </summary>
public sealed partial class SsAppMembershipInvitePanel : ComponentBase
{
    [Parameter]
    public IEnumerable<string>? Roles { get; set; }

    /// <summary>
    /// Pool of permissions the caller may grant to this invitee.
    /// When null or empty the permission field is hidden.
    /// </summary>
    [Parameter]
    public IEnumerable<PermissionDefinitionVm>? AvailablePermissions { get; set; }

    [Parameter]
    public bool IsBusy { get; set; }

    [Parameter]
    public string? ErrorMessage { get; set; }

    [Parameter]
    public EventCallback<InviteRequestVm> OnInvite { get; set; }

    /// <summary>
    /// Async invite handler. Preferred over <see cref="OnInvite"/> for
    /// async work — the panel awaits the returned <see cref="Task{TResult}"/>,
    /// and reports success via the boolean (treated as the success signal
    /// when combined with <see cref="ResetOnSuccess"/>). Returning false
    /// keeps the form intact for a retry.
    /// </summary>
    [Parameter]
    public Func<InviteRequestVm, Task<bool>>? OnInviteAsync { get; set; }

    [Parameter]
    public string DefaultRole { get; set; } = "Member";

    [Parameter]
    public bool ResetOnSuccess { get; set; } = true;

    private InviteFormModel _model = new();
    /// <summary>
    /// Ordinal comparison keeps permission keys case-sensitive, so keys differing only by case are
    /// distinct selections.
    /// </summary>
    private HashSet<string> _selectedPermissions = new(StringComparer.Ordinal);

    private EditContext? _editContext;
    private string? _lastSuccessEmail;
    private bool _initialised;

    protected override void OnParametersSet()
    {
        // Runs once so later parameter updates never overwrite what the user has typed;
        // DefaultRole changes after first render only affect the next reset.
        if (!_initialised)
        {
            _model.Role = DefaultRole;
            _editContext = new EditContext(_model);
            _initialised = true;
        }
    }

    /// <summary>
    /// Add and Remove are idempotent, so repeated change events for the same checkbox state do no
    /// harm.
    /// </summary>
    private void TogglePermission(string key, bool granted)
    {
        if (granted) _selectedPermissions.Add(key);
        else _selectedPermissions.Remove(key);
    }

    private async Task HandleSubmit()
    {
        // Email is trimmed but Note is not; a whitespace-only note becomes null so the host never
        // receives blank text.
        var request = new InviteRequestVm
        {
            Email = _model.Email.Trim(),
            Role = _model.Role,
            Permissions = _selectedPermissions.ToArray(),
            Note = string.IsNullOrWhiteSpace(_model.Note) ? null : _model.Note,
        };

        bool success;
        if (OnInviteAsync is not null)
        {
            success = await OnInviteAsync(request);
        }
        else
        {
            await OnInvite.InvokeAsync(request);
            // Without an async handler there is no result to read, so success is inferred from
            // ErrorMessage after the callback; the host must set it during the callback for a
            // failure to keep the form.
            success = string.IsNullOrEmpty(ErrorMessage);
        }

        // With ResetOnSuccess off, _lastSuccessEmail is never set and no success banner appears.
        if (ResetOnSuccess && success)
        {
            _lastSuccessEmail = request.Email;
            // A fresh model and EditContext drop prior validation messages and modified-field
            // state, which editing the old model in place would keep.
            _model = new InviteFormModel { Role = DefaultRole };
            _selectedPermissions = new HashSet<string>(StringComparer.Ordinal);
            _editContext = new EditContext(_model);
        }
    }

    private sealed class InviteFormModel
    {
        [Required(ErrorMessage = "Email is required")]
        [EmailAddress(ErrorMessage = "Enter a valid email")]
        public string Email { get; set; } = "";

        [Required(ErrorMessage = "Role is required")]
        public string Role { get; set; } = "Member";

        public string? Note { get; set; }
    }
}
