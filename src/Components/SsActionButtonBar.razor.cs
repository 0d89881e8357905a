using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Controls.Components.Internal;
using MelnoLia.DynamicForms.Abstractions;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Action button bar for a form submission. Renders one Radzen button per
/// enabled CustomAction the definition lists, filtered by the submission's current
/// status (so a "Withdraw" only shows while Submitted, etc.) and ordered by Order.
/// The default action is rendered with the primary button style.
/// </summary>
public class SsActionButtonBar : ComponentBase
{
    [Parameter, EditorRequired] public FormDefinitionDto Definition  { get; set; } = default!;
    [Parameter, EditorRequired] public FormSubmissionDto Submission  { get; set; } = default!;

    /// <summary>
    /// Host invokes the action's handler. In in-process mode the host
    /// passes a closure that calls the executor directly; in HTTP mode
    /// the host passes a closure that POSTs to the route the principal
    /// registered. The bar handles confirm-dialog gating and busy state.
    /// </summary>
    [Parameter] public EventCallback<InvokeCustomActionRequest> OnInvoke { get; set; }

    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public string? LastError { get; set; }

    [Inject] DialogService Dialogs { get; set; } = default!;

    List<FormCustomActionDto> _visible = new();

    // Cached filtered visible-actions list. Cheap to recompute, but
    // OrderBy + Where allocates per render; cache on parameter change.
    FormDefinitionDto? _lastDef;
    FormSubmissionStatus? _lastStatus;
    protected override void OnParametersSet()
    {
        var currentStatus = Submission?.Status;
        // The list is rebuilt only when a different Definition instance arrives or the status
        // changes; mutating the same Definition in place keeps the old list.
        if (ReferenceEquals(Definition, _lastDef)
            && currentStatus == _lastStatus)
        {
            return;
        }
        // A null Definition or null Submission yields an empty list, which renders the "No actions
        // available" message.
        _visible = Definition?.CustomActions
            .Where(a => a.IsEnabled)
            .Where(a => Submission is not null &&
                        a.AllowedFromStatuses.Contains(Submission.Status))
            .OrderBy(a => a.Order)
            .ToList()
            ?? new List<FormCustomActionDto>();
        _lastDef = Definition;
        _lastStatus = currentStatus;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-action-bar");
        if (!string.IsNullOrEmpty(LastError))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ss-action-bar__error");
            builder.AddAttribute(4, "role", "alert");
            builder.AddMarkupContent(5, "<span class=\"material-icons\">error_outline</span>");
            builder.OpenElement(6, "span");
            builder.AddContent(7, LastError);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_visible.Count == 0)
        {
            builder.AddMarkupContent(8, "<div class=\"ss-action-bar__empty\">No actions available for this submission.</div>");
        }
        else
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "ss-action-bar__buttons");
            foreach (var action in _visible)
            {
                builder.OpenComponent<RadzenButton>(11);
                builder.AddComponentParameter(12, "Text", action.Label);
                builder.AddComponentParameter(13, "Icon", action.Icon);
                builder.AddComponentParameter(14, "ButtonStyle", MapStyle(action));
                builder.AddComponentParameter(15, "Disabled", IsBusy);
                // Only the clicked button shows a spinner while the host reports busy; every
                // button is disabled meanwhile.
                builder.AddComponentParameter(16, "IsBusy", _clickedKey == action.Key && IsBusy);
                builder.AddComponentParameter(17, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => HandleClick(action)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// A default action is always primary, whatever style it declares; an unmapped style falls back
    /// to primary too.
    /// </summary>
    static ButtonStyle MapStyle(FormCustomActionDto action) => action.IsDefault
        ? ButtonStyle.Primary
        : action.ButtonStyle switch
        {
            CustomActionButtonStyle.Primary => ButtonStyle.Primary,
            CustomActionButtonStyle.Secondary => ButtonStyle.Secondary,
            CustomActionButtonStyle.Success => ButtonStyle.Success,
            CustomActionButtonStyle.Danger => ButtonStyle.Danger,
            CustomActionButtonStyle.Warning => ButtonStyle.Warning,
            CustomActionButtonStyle.Info => ButtonStyle.Info,
            _ => ButtonStyle.Primary,
        };

    string? _clickedKey;

    async Task HandleClick(FormCustomActionDto action)
    {
        // The key is set before the dialog opens and cleared in the finally, so cancelling or a
        // throwing host both reset the spinner target.
        _clickedKey = action.Key;
        try
        {
            string? note = null;
            if (action.RequiresConfirmation)
            {
                var confirmedNote = await OpenConfirmAsync(action);
                // A null result means the dialog closed without confirming, including an overlay
                // click; nothing is sent.
                if (confirmedNote is null) return; // user cancelled
                // A blank or whitespace note is sent as null rather than as an empty string.
                note = string.IsNullOrWhiteSpace(confirmedNote) ? null : confirmedNote;
            }

            var req = new InvokeCustomActionRequest
            {
                SubmissionId = Submission.Id,
                CustomActionKey = action.Key,
                Note = note,
            };
            // The host's OnInvoke closure does the actual route invocation
            // (in-process via direct executor or in HTTP via api client),
            // including response handling and re-fetch of the submission.
            // This method has no view of the result; the host's Submission
            // parameter updates once the re-fetch completes, which flows
            // back through OnParametersSet.
            await OnInvoke.InvokeAsync(req);
        }
        finally
        {
            _clickedKey = null;
        }
    }

    async Task<string?> OpenConfirmAsync(FormCustomActionDto action)
    {
        // An empty prompt falls back to "Confirm: <label>?", e.g. "Confirm: Withdraw?".
        var prompt = string.IsNullOrEmpty(action.ConfirmationPrompt)
            ? $"Confirm: {action.Label}?"
            : action.ConfirmationPrompt;
        // Any dialog result that is not a string becomes null and counts as a cancel.
        return await Dialogs.OpenAsync<ConfirmDialog>(
            action.Label,
            new Dictionary<string, object> { ["Prompt"] = prompt, ["NoteValue"] = string.Empty, ["ConfirmLabel"] = action.Label },
            new DialogOptions { CloseDialogOnOverlayClick = true }) as string;
    }
}
