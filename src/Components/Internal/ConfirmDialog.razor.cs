using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Controls.Components.Internal;

/// <summary>
/// Reusable confirm prompt with an optional note TextArea. Dialog resolves
/// with the note string (empty if the user didn't type anything) on confirm
/// and with <c>null</c> on cancel; the caller decides whether to submit.
/// </summary>
public class ConfirmDialog : ComponentBase
{
    /// <summary>
    /// Buttons resolve the dialog through this service, so the component only works when opened via
    /// DialogService.
    /// </summary>
    [Inject] private DialogService Dialogs { get; set; } = default!;

    /// <summary>One-line human-readable question shown at the top of the dialog.</summary>
    [Parameter] public string Prompt { get; set; } = string.Empty;

    /// <summary>Initial text of the note box.</summary>
    [Parameter] public string NoteValue { get; set; } = string.Empty;

    /// <summary>Dialog confirm-button text. Default "Confirm".</summary>
    [Parameter] public string ConfirmLabel { get; set; } = "Confirm";

    private string _note = string.Empty;

    protected override void OnParametersSet()
    {
        // The note is reset to NoteValue on every parameter set, which discards anything typed if
        // the parent re-renders the dialog with new parameters.
        _note = NoteValue;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenElement(1, "p");
        builder.AddAttribute(2, "class", "ss-action-bar__confirm-prompt");
        builder.AddContent(3, Prompt);
        builder.CloseElement();

        builder.OpenComponent<RadzenTextArea>(4);
        builder.AddComponentParameter(5, "Value", _note);
        // Two-way binding by hand: the typed text is kept locally and only leaves the dialog
        // through the confirm button.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _note = v));
        builder.AddComponentParameter(7, "Placeholder", "Optional note");
        builder.AddComponentParameter(8, "Rows", 3);
        builder.AddComponentParameter(9, "Style", "width: 100%;");
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ss-action-bar__confirm-actions");

        builder.OpenComponent<RadzenButton>(12);
        builder.AddComponentParameter(13, "ButtonStyle", ButtonStyle.Light);
        builder.AddComponentParameter(14, "Text", "Cancel");
        builder.AddComponentParameter(15, "Click",
            EventCallback.Factory.Create<MouseEventArgs>(this, _ => Dialogs.Close(null)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(16);
        builder.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(18, "Text", ConfirmLabel);
        builder.AddComponentParameter(19, "Click",
            EventCallback.Factory.Create<MouseEventArgs>(this, _ => Dialogs.Close(_note ?? string.Empty)));
        builder.CloseComponent();

        builder.CloseElement(); // actions

        builder.CloseElement();
    }
}
