/*
 * Renders one form field as a labelled dropdown, or as plain text when the field is read-only. The
 * dropdown's options and placeholder come from the field's JSON config. OnParametersSet parses
 * that config into _config before rendering, and BuildRenderTree reads it. The label text is
 * resolved for the current UI culture from the field's label, resource key and overrides.
 * Selections flow from the dropdown through HandleValueChanged to ValueChanged, and an empty
 * choice is reported as null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;
using MelnoLia.Controls.Localization;
using MelnoLia.Controls.Resources;
using MelnoLia.DynamicForms.Abstractions;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Components.Fields;

/// <summary>
/// Dropdown selectie met opties uit de field-config.
/// </summary>
public class SsFieldSelect : ComponentBase
{
    private SsFieldSelectConfig _config = new();
    /// <summary>
    /// Holds the ConfigJson instance that was last parsed. The comparison is by reference, so a
    /// null config on the first render is never parsed and the default-constructed _config with its
    /// options stays in use.
    /// </summary>
    private string? _lastConfigJson;

    [Parameter, EditorRequired] public FormFieldDefinitionDto Field { get; set; } = default!;

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public string? ValidationError { get; set; }

    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = default!;
    [Inject] private ICultureContext CultureContext { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasValue = !string.IsNullOrEmpty(Value);
        var hasError = !string.IsNullOrEmpty(ValidationError);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "ss-field__label " + (Field.IsRequired ? "ss-field__label--required" : ""));
        builder.AddContent(4, SsFieldLabel.From(Field.Label, Field.LabelResourceKey, Field.LabelOverridesJson).Resolve(CultureContext.UiCulture, L));
        builder.CloseElement();

        // Read-only mode replaces the dropdown with plain text and shows a dash when the value is
        // null or empty.
        if (ReadOnly)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ss-field__readonly " + (hasValue ? "" : "ss-field__readonly--empty"));
            builder.AddContent(7, hasValue ? Value : "—");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ss-field__input " + (hasError ? "ss-field__input--invalid" : ""));
            builder.OpenComponent<RadzenDropDown<string>>(10);
            builder.AddComponentParameter(11, "Value", Value ?? string.Empty);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
            builder.AddComponentParameter(13, "Data", _config.Options);
            // Only IsBusy disables the dropdown; ReadOnly is handled by the other branch, which
            // renders no dropdown at all.
            builder.AddComponentParameter(14, "Disabled", IsBusy);
            builder.AddComponentParameter(15, "AllowClear", true);
            // Without a configured placeholder, the fixed text "Select…" is shown.
            builder.AddComponentParameter(16, "Placeholder", _config.Placeholder ?? "Select…");
            builder.AddComponentParameter(17, "Style", "width: 100%;");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Field.HelpText))
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "ss-field__help");
            builder.AddContent(20, Field.HelpText);
            builder.CloseElement();
        }

        if (hasError)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "ss-field__error");
            builder.AddContent(23, ValidationError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // This runs before each render that new parameters trigger, so _config matches the current
        // field by the time BuildRenderTree reads it.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsFieldConfig.Parse<SsFieldSelectConfig>(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }
    }

    /// <summary>
    /// Any empty or null selection is reported as null, so callers see a single empty state; other
    /// values pass through unchanged.
    /// </summary>
    private Task HandleValueChanged(string? next)
        => ValueChanged.InvokeAsync(string.IsNullOrEmpty(next) ? null : next);
}
