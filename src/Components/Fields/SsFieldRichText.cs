/*
 * Renders a labelled rich-text field around Radzen's HTML editor. Incoming HTML goes through one
 * shared HtmlSanitizer before it is shown. HandleValueChanged cuts edits to the configured maximum
 * length and remembers the last string it reported. BuildRenderTree passes that exact string back
 * to the editor without sanitising it, and sanitises any other incoming Value first. The config is
 * re-parsed only when the ConfigJson reference changes.
 */
using System.Threading.Tasks;
using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;
using MelnoLia.Controls.Extensions;
using MelnoLia.Controls.Localization;
using MelnoLia.Controls.Providers;
using MelnoLia.Controls.Resources;
using MelnoLia.DynamicForms.Abstractions;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Components.Fields;

/// <summary>Radzen HTML editor with a configurable character limit.</summary>
public class SsFieldRichText : ComponentBase
{
    [Parameter, EditorRequired] public FormFieldDefinitionDto Field { get; set; } = null!;
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public string? ValidationError { get; set; }

    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;
    [Inject] private ICultureContext CultureContext { get; set; } = null!;

    // Stored HTML is cleaned of script and event-handler markup before it is shown, read-only or
    // in the editor. Text this editor has just reported comes back unchanged, so typing keeps its
    // caret.
    private static readonly HtmlSanitizer _sanitizer = new();
    /// <summary>
    /// Only MaxLength is read from this config, and only in HandleValueChanged.
    /// </summary>
    private SsFieldRichTextConfig _config = new();
    private string? _lastConfigJson;
    /// <summary>
    /// Matched with string equality in BuildRenderTree, not by reference as the other fields do.
    /// </summary>
    private string? _lastReported;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "ss-field__label " + (Field.IsRequired ? "ss-field__label--required" : ""));
        builder.AddContent(4, SsFieldLabel.From(Field.Label, Field.LabelResourceKey, Field.LabelOverridesJson).Resolve(CultureContext.UiCulture, L));
        builder.CloseElement();

        if (ReadOnly)
        {
            var empty = string.IsNullOrEmpty(Value);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ss-field__readonly " + (empty ? "ss-field__readonly--empty" : ""));
            // Non-empty HTML is sanitised and then inserted as raw markup; empty or null Value
            // shows a dash.
            if (empty)
                builder.AddMarkupContent(7, "—");
            else
                builder.AddContent(8, new MarkupString(_sanitizer.Sanitize(Value!)));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "ss-field__input " + (string.IsNullOrEmpty(ValidationError) ? "" : "ss-field__input--invalid"));

            builder.OpenComponent<RadzenHtmlEditor>(11);
            // If Value equals _lastReported it passes through untouched; a null Value is sanitised
            // as an empty string, so the editor receives "".
            builder.AddComponentParameter(12, "Value", Value is not null && Value == _lastReported ? Value : _sanitizer.Sanitize(Value ?? string.Empty));
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
            builder.AddComponentParameter(14, "Disabled", IsBusy);
            // Fixed editor height, not taken from config.
            builder.AddComponentParameter(15, "Style", "height: 200px;");
            builder.CloseComponent();

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Field.HelpText))
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "ss-field__help");
            builder.AddContent(18, Field.HelpText);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(ValidationError))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ss-field__error");
            builder.AddContent(21, ValidationError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Re-parses only when a different ConfigJson instance arrives.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsFieldConfig.Parse<SsFieldRichTextConfig>(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }
    }

    // Truncate at the configured max rather than blocking the edit outright.
    private Task HandleValueChanged(string? next)
    {
        // The limit counts every character of the HTML string, tags included; with MaxLength 10, a
        // 15-character string keeps its first 10 characters.
        if (_config.MaxLength is { } max && next is not null && next.Length > max)
            next = next[..max];
        // Stores the truncated text, so the parent's echo matches and skips sanitising.
        _lastReported = next;
        // May emit null if the editor reports null.
        return ValueChanged.InvokeAsync(next);
    }
}
