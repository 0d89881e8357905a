/*
 * Renders a labelled numeric input. Value stays an invariant-culture string, while the Radzen
 * numeric works with decimal?. OnParametersSet parses the config and Value only when their
 * references change. HandleValueChanged writes the decimal back as an invariant string and caches
 * it, so the parent's echo is not parsed again. Read-only mode shows the stored string as it is,
 * not reformatted.
 */
using System.Globalization;
using System.Threading.Tasks;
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

/// <summary>Numeric form input with optional range / step constraints.</summary>
public class SsFieldNumber : ComponentBase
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
    private SsFieldNumberConfig _config = new();
    /// <summary>
    /// Compared by reference, so only a new string instance triggers a re-parse.
    /// </summary>
    private string? _lastConfigJson;

    // Radzen's numeric works with decimal?, so re-materialise Value's
    // invariant string back into a nullable on each sync pass.
    private decimal? _numericValue;
    /// <summary>
    /// The Value reference last synced into _numericValue, or last emitted by HandleValueChanged.
    /// </summary>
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
            var empty = string.IsNullOrEmpty(Value);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ss-field__readonly " + (empty ? "ss-field__readonly--empty" : ""));
            // Shows the stored invariant string unchanged, so "1234.5" reads the same under every
            // culture.
            builder.AddContent(7, empty ? "—" : Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ss-field__input " + (string.IsNullOrEmpty(ValidationError) ? "" : "ss-field__input--invalid"));

            builder.OpenComponent<RadzenNumeric<decimal?>>(10);
            builder.AddComponentParameter(11, "Value", _numericValue);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, HandleValueChanged));
            builder.AddComponentParameter(13, "Disabled", IsBusy);
            // Min and Max pass straight to Radzen; nothing here clamps the value.
            builder.AddComponentParameter(14, "Min", _config.Min);
            builder.AddComponentParameter(15, "Max", _config.Max);
            // Formatted with the invariant culture, so a step of 0.5 is passed as "0.5"; it is
            // null when no step is configured.
            builder.AddComponentParameter(16, "Step", _config.Step?.ToString(CultureInfo.InvariantCulture));
            // May be null when the config sets no placeholder.
            builder.AddComponentParameter(17, "Placeholder", _config.Placeholder);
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

        if (!string.IsNullOrEmpty(ValidationError))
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
        // Re-parses only when a different ConfigJson instance arrives.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsFieldConfig.Parse<SsFieldNumberConfig>(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }
        // Reference-equality guard. Without it the numeric sync would
        // re-parse on every parent render even when nothing changed.
        if (!ReferenceEquals(Value, _lastValue))
        {
            // "42" becomes 42; an empty string or text that is not a number, such as "x", becomes
            // null.
            _numericValue = string.IsNullOrEmpty(Value) ? (decimal?)null
                          : decimal.TryParse(Value, NumberStyles.Number,
                                             CultureInfo.InvariantCulture, out var d) ? d
                          : null;
            _lastValue = Value;
        }
    }

    private Task HandleValueChanged(decimal? next)
    {
        // The local value is set first so the next render shows the edit before the parent
        // responds.
        _numericValue = next;
        // Emit in invariant form so storage stays consistent across cultures.
        _lastValue = next?.ToString(CultureInfo.InvariantCulture);
        // Passes null when the user clears the input.
        return ValueChanged.InvokeAsync(_lastValue);
    }
}
