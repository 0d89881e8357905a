/*
 * Renders a labelled multi-select dropdown whose options come from the parsed field config, and
 * stores the selection as a JSON array string. OnParametersSet re-parses the config and Value when
 * their references change. HandleValueChanged serialises the new selection and remembers that
 * string, so a parent echoing it back skips the re-parse, then raises ValueChanged. Read-only mode
 * joins the items with commas, or shows a dash when nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;
using MelnoLia.Controls.Extensions;
using MelnoLia.Controls.Localization;
using MelnoLia.Controls.Providers;
using MelnoLia.Controls.Resources;
using MelnoLia.DynamicForms.Abstractions;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Components.Fields;

/// <summary>Multi-value dropdown. Stored as a JSON-encoded list (e.g. ["a","b"]).</summary>
public class SsFieldMultiSelect : ComponentBase
{
    [Parameter, EditorRequired] public FormFieldDefinitionDto Field { get; set; } = null!;
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public string? ValidationError { get; set; }

    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;
    [Inject] private ICultureContext CultureContext { get; set; } = null!;

    /// <summary>
    /// Holds defaults until OnParametersSet parses Field.ConfigJson.
    /// </summary>
    private SsFieldSelectConfig _config = new();
    /// <summary>
    /// Compared by reference, not by text.
    /// </summary>
    private string? _lastConfigJson;

    /// <summary>
    /// Never null; an empty list means nothing is selected.
    /// </summary>
    private List<string> _selected = new();
    private string? _lastValue;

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
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ss-field__readonly " + (_selected.Count == 0 ? "ss-field__readonly--empty" : ""));
            // For example, a stored ["a","b"] is shown as "a, b".
            builder.AddContent(7, _selected.Count == 0 ? "—" : string.Join(", ", _selected));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ss-field__input " + (string.IsNullOrEmpty(ValidationError) ? "" : "ss-field__input--invalid"));

            builder.OpenComponent<RadzenDropDown<IEnumerable<string>>>(10);
            builder.AddComponentParameter(11, "Value", _selected);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, HandleValueChanged));
            // Only the configured options are offered for selection.
            builder.AddComponentParameter(13, "Data", _config.Options);
            builder.AddComponentParameter(14, "Multiple", true);
            builder.AddComponentParameter(15, "Chips", true);
            builder.AddComponentParameter(16, "AllowClear", true);
            builder.AddComponentParameter(17, "Disabled", IsBusy);
            // Falls back to a fixed text that does not go through the localizer.
            builder.AddComponentParameter(18, "Placeholder", _config.Placeholder ?? "Select…");
            builder.AddComponentParameter(19, "Style", "width: 100%;");
            builder.CloseComponent();

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Field.HelpText))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "ss-field__help");
            builder.AddContent(22, Field.HelpText);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(ValidationError))
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "ss-field__error");
            builder.AddContent(25, ValidationError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Re-parses only when a different ConfigJson instance arrives.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsFieldConfig.Parse<SsFieldSelectConfig>(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }
        // The selection round-trips through a JSON string (the underlying
        // Value), so re-parse the list whenever the string changes from
        // outside. Reference compare avoids re-parsing on every render that
        // happens to pass the same string.
        if (!ReferenceEquals(Value, _lastValue))
        {
            _selected = Deserialize(Value);
            _lastValue = Value;
        }
    }

    /// <summary>
    /// Returns an empty list for null or whitespace input, for the JSON literal null, and for
    /// malformed JSON such as a,b without brackets, so callers never see null.
    /// </summary>
    private static List<string> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new List<string>();
        // JsonSerializer.Deserialize returns null for the literal null, hence the fallback.
        try { return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>(); }
        catch (JsonException) { return new List<string>(); }
    }

    // Radzen's multi-select passes Value as IEnumerable<string>?. Normalise and
    // announce the new JSON to our caller.
    private Task HandleValueChanged(IEnumerable<string>? next)
    {
        // A null selection becomes an empty list, which keeps _selected non-null.
        _selected = next?.ToList() ?? new List<string>();
        // Clearing every item serialises to "[]", not to null or an empty string, so the stored
        // value after a clear is "[]".
        _lastValue = JsonSerializer.Serialize(_selected);
        // Emits the same string cached in _lastValue, so a parent that passes it straight back
        // skips the re-parse.
        return ValueChanged.InvokeAsync(_lastValue);
    }
}
