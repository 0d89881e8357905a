/*
 * Renders one labelled money field. In edit mode it shows a Radzen numeric for the amount and, if
 * the config allows it, a currency dropdown. In read-only mode it shows the formatted amount, plus
 * an approximate figure in the viewer's display currency when that currency differs.
 * OnParametersSetAsync parses the config and Value only when their string references change, then
 * calls ConvertAsync. The amount handler, the currency handler and the culture-change event also
 * finish in ConvertAsync. ConvertAsync shares one CancellationTokenSource with Dispose, which also
 * unsubscribes from the culture event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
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

/// <summary>
/// Renders a money field: a numeric amount input and an optional ISO
/// currency picker. In read-only mode the original figure is shown
/// alongside an approximate conversion into the viewer's display currency
/// when that differs from the field's currency. When the field has no
/// stored currency, the configured currency (or GBP) is used. Persisted as
/// the amount string equivalent of a <see cref="Money"/> the caller builds
/// from this component's outputs.
/// </summary>
public class SsFieldMoney : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public FormFieldDefinitionDto Field { get; set; } = null!;
    /// <summary>
    /// The amount as an invariant-culture decimal string; empty or unparseable text means no
    /// amount.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public string? ValidationError { get; set; }

    /// <summary>
    /// The stored ISO currency code for this value. Empty/null means none
    /// has been chosen yet — the picker shows the configured default and
    /// <see cref="CurrencyCodeChanged"/> emits the user's pick.
    /// </summary>
    [Parameter] public string? CurrencyCode { get; set; }
    /// <summary>
    /// Raised only when the user picks in the dropdown; HandleCurrencyChanged also writes the pick
    /// into CurrencyCode so EffectiveCode updates at once.
    /// </summary>
    [Parameter] public EventCallback<string> CurrencyCodeChanged { get; set; }

    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;
    [Inject] private ICurrencyConverter Converter { get; set; } = null!;
    [Inject] private ICultureContext CultureContext { get; set; } = null!;

    /// <summary>
    /// Holds defaults until OnParametersSetAsync parses Field.ConfigJson, which happens before the
    /// first render.
    /// </summary>
    private SsMoneyConfig _config = new();
    /// <summary>
    /// Compared by reference, so a new string instance with identical text still triggers a
    /// re-parse.
    /// </summary>
    private string? _lastConfigJson;
    /// <summary>
    /// Built once from the registry and shared by every instance as the dropdown's data.
    /// </summary>
    private static readonly IReadOnlyList<string> _currencyCodes =
        CurrencyRegistry.All.Select(c => c.Code).ToList();

    /// <summary>
    /// Null when Value is empty or fails to parse; the read-only view then shows a dash.
    /// </summary>
    private decimal? _amount;
    /// <summary>
    /// HandleAmountChanged stores the string it emits here, so if the parent passes that same
    /// string back, the re-parse is skipped.
    /// </summary>
    private string? _lastValue;
    /// <summary>
    /// Null whenever no conversion applies, the request was cancelled, or the converter threw.
    /// </summary>
    private Money? _converted;
    /// <summary>
    /// Each ConvertAsync call cancels and replaces this, so an earlier conversion still running
    /// gets a cancelled token.
    /// </summary>
    private CancellationTokenSource? _cts;

    // The currency the amount is denominated in. Falls back to the field's
    // configured currency, then GBP, when the field hasn't stored one yet.
    private string EffectiveCode =>
        string.IsNullOrWhiteSpace(CurrencyCode)
            ? (string.IsNullOrWhiteSpace(_config.CurrencyCode) ? "GBP" : _config.CurrencyCode)
            : CurrencyCode;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ss-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "ss-field__label " + (Field.IsRequired ? "ss-field__label--required" : ""));
        builder.AddAttribute(4, "aria-required", Field.IsRequired ? "true" : null);
        builder.AddContent(5, SsFieldLabel.From(Field.Label, Field.LabelResourceKey, Field.LabelOverridesJson).Resolve(CultureContext.UiCulture, L));
        builder.CloseElement();

        if (ReadOnly)
        {
            builder.OpenElement(6, "div");
            // The empty modifier is added only when there is no amount to show.
            builder.AddAttribute(7, "class", "ss-field__readonly " + (_amount.HasValue ? "" : "ss-field__readonly--empty"));
            if (_amount is { } amount)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "ss-money");

                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "ss-money__primary");
                // Always shown in EffectiveCode; for example, 12.5 with no stored or configured
                // currency is formatted as a GBP amount in FormatCulture.
                builder.AddContent(12, CurrencyRegistry.Format(new Money(amount, EffectiveCode), CultureContext.FormatCulture));
                builder.CloseElement();

                // ConvertAsync only fills _converted when the display currency differs, so for a
                // matching currency only the primary figure appears.
                if (_converted is { } converted)
                {
                    var approx = CurrencyRegistry.Format(converted, CultureContext.FormatCulture);
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "ss-money__approx");
                    // The localized template receives the formatted approximate figure as its {0}
                    // argument.
                    builder.AddAttribute(15, "aria-label", string.Format(L["ConvertedApprox"].Value, approx));
                    builder.AddMarkupContent(16, "\n                            ≈ ");
                    builder.AddContent(17, approx);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                // Shown as raw markup when no amount parsed.
                builder.AddMarkupContent(18, "—");
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ss-field__money-edit " + (string.IsNullOrEmpty(ValidationError) ? "" : "ss-field__input--invalid"));

            builder.OpenComponent<RadzenNumeric<decimal?>>(21);
            builder.AddComponentParameter(22, "Value", _amount);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, HandleAmountChanged));
            builder.AddComponentParameter(24, "Disabled", IsBusy);
            // Min and Max come straight from config; this component does not clamp the amount
            // itself.
            builder.AddComponentParameter(25, "Min", _config.Min);
            builder.AddComponentParameter(26, "Max", _config.Max);
            // A configured placeholder wins; otherwise the localized "Amount" text is used.
            builder.AddComponentParameter(27, "Placeholder", _config.Placeholder ?? L["Amount"].Value);
            builder.AddComponentParameter(28, "aria-label", L["Amount"]);
            builder.CloseComponent();

            // Without this flag there is no picker, and the currency stays whatever EffectiveCode
            // resolves to.
            if (_config.AllowCurrencySelect)
            {
                builder.OpenComponent<RadzenDropDown<string>>(29);
                builder.AddComponentParameter(30, "Data", _currencyCodes);
                // Shows EffectiveCode, so the fallback currency appears preselected even though
                // nothing is emitted until the user picks.
                builder.AddComponentParameter(31, "Value", EffectiveCode);
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleCurrencyChanged));
                builder.AddComponentParameter(33, "Disabled", IsBusy);
                builder.AddComponentParameter(34, "aria-label", L["Currency"]);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Field.HelpText))
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "ss-field__help");
            builder.AddContent(37, Field.HelpText);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(ValidationError))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "ss-field__error");
            builder.AddContent(40, ValidationError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Must stay paired with the unsubscribe in Dispose.
        CultureContext.Changed += OnCultureChanged;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reference check, so the config is re-parsed only when a different string instance
        // arrives.
        if (Field is not null && !ReferenceEquals(Field.ConfigJson, _lastConfigJson))
        {
            _config = SsMoneyConfig.Parse(Field.ConfigJson);
            _lastConfigJson = Field.ConfigJson;
        }

        if (!ReferenceEquals(Value, _lastValue))
        {
            // Uses NumberStyles.Number with the invariant culture: "1234.5" becomes 1234.5, while
            // "abc" and "" both become null.
            _amount = string.IsNullOrEmpty(Value) ? (decimal?)null
                    : decimal.TryParse(Value, NumberStyles.Number,
                                       CultureInfo.InvariantCulture, out var d) ? d
                    : null;
            _lastValue = Value;
        }

        // Runs on every parameter pass, not only when the amount or currency changed.
        await ConvertAsync();
    }

    private async Task HandleAmountChanged(decimal? next)
    {
        // Local state is updated before notifying, so the parent's echo of _lastValue passes the
        // reference guard.
        _amount = next;
        // A cleared amount emits null rather than an empty string.
        _lastValue = next?.ToString(CultureInfo.InvariantCulture);
        await ValueChanged.InvokeAsync(_lastValue);
        await ConvertAsync();
    }

    private async Task HandleCurrencyChanged(string? code)
    {
        CurrencyCode = code;
        // Emits the raw pick, which may be null; EffectiveCode then falls back to the config
        // currency or GBP.
        if (CurrencyCodeChanged.HasDelegate) await CurrencyCodeChanged.InvokeAsync(code);
        await ConvertAsync();
    }

    /// <summary>
    /// async void because it is an event handler; the re-render goes through InvokeAsync so it runs
    /// on the renderer's context.
    /// </summary>
    private async void OnCultureChanged()
    {
        await ConvertAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task ConvertAsync()
    {
        // Cancels and disposes the previous source before creating a new one, so only the newest
        // call holds a live token.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        // Cleared before any await, so a render during conversion shows no approximate figure.
        _converted = null;
        // Convert when the viewer's display currency differs from the
        // field's. When they match or there is no amount, the plain
        // Money render in markup is enough.
        var display = CultureContext.DisplayCurrency;
        // Compared case-insensitively: amount 10 in "EUR" with display "eur" skips conversion, but
        // with display "USD" it converts.
        if (_amount is { } amount && display is not null
            && !string.Equals(display, EffectiveCode, StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                _converted = await Converter.ConvertAsync(
                    new Money(amount, EffectiveCode), display, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                // superseded — fine
            }
            catch
            {
                // Rate resolver unavailable: leave the row as-is.
                _converted = null;
            }
        }
    }

    /// <summary>
    /// Unhooks the culture event and cancels any conversion still pending.
    /// </summary>
    public void Dispose()
    {
        CultureContext.Changed -= OnCultureChanged;
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
