/*
 * Renders one form field as a labelled text input, or as plain text when the field is read-only.
 * The field's parsed config decides between a three-row text area and a single-line text box.
 * OnParametersSet parses ConfigJson into _config only when the string instance changes, and
 * BuildRenderTree reads its Multiline, MaxLength and Placeholder settings. The label is resolved
 * for the current UI culture, and edits pass through HandleValueChanged to ValueChanged unchanged.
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

public class SsFieldText : ComponentBase
{
    private SsFieldTextConfig _config = new();
    /// <summary>
    /// Holds the ConfigJson instance that was last parsed. Because of the reference check, a null
    /// config on the first render keeps the default-constructed _config.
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
        // Both editing branches share this class string, so either input gets the invalid modifier
        // whenever a validation error is present.
        var inputClass = "ss-field__input " + (hasError ? "ss-field__input--invalid" : "");

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "ss-field__label " + (Field.IsRequired ? "ss-field__label--required" : ""));
        builder.AddContent(4, SsFieldLabel.From(Field.Label, Field.LabelResourceKey, Field.LabelOverridesJson).Resolve(CultureContext.UiCulture, L));
        builder.CloseElement();

        // The three branches are exclusive, and read-only takes priority over Multiline. Each
        // branch uses its own sequence numbers so the renderer can tell the inputs apart when the
        // mode switches.
        if (ReadOnly)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ss-field__readonly " + (hasValue ? "" : "ss-field__readonly--empty"));
            builder.AddContent(7, hasValue ? Value : "—");
            builder.CloseElement();
        }
        else if (_config.Multiline)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", inputClass);
            builder.OpenComponent<RadzenTextArea>(10);
            builder.AddComponentParameter(11, "Value", Value ?? string.Empty);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
            builder.AddComponentParameter(13, "Disabled", IsBusy);
            // An unset MaxLength is passed as null, so no limit is rendered (a maxlength of 0 would
            // refuse every character). The cast makes the value match the nullable long parameter type.
            builder.AddComponentParameter(14, "MaxLength", (long?)_config.MaxLength);
            builder.AddComponentParameter(15, "Placeholder", _config.Placeholder);
            // Text areas always open at three rows; this height is not read from the config.
            builder.AddComponentParameter(16, "Rows", 3);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", inputClass);
            builder.OpenComponent<RadzenTextBox>(19);
            builder.AddComponentParameter(20, "Value", Value ?? string.Empty);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
            builder.AddComponentParameter(22, "Disabled", IsBusy);
            // Uses the same nullable cast as the text area, so an unset limit renders no
            // maxlength.
            builder.AddComponentParameter(23, "MaxLength", (long?)_config.MaxLength);
            builder.AddComponentParameter(24, "Placeholder", _config.Placeholder);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Help text and the error message render below the input in every mode, read-only
        // included.
        if (!string.IsNullOrEmpty(Field.HelpText))
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "ss-field__help");
            builder.AddContent(27, Field.HelpText);
            builder.CloseElement();
        }

        if (hasError)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "ss-field__error");
            builder.AddContent(30, ValidationError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Reparses only when ConfigJson is a different string instance than last time. An equal
        // string held in a new object still reparses.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsFieldConfig.Parse<SsFieldTextConfig>(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }
    }

    /// <summary>
    /// Values pass through unchanged, so empty text is not turned into null the way the select
    /// field does it.
    /// </summary>
    private Task HandleValueChanged(string? next) => ValueChanged.InvokeAsync(next);
}
