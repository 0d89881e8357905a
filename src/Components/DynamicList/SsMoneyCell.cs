using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MelnoLia.Controls.Resources;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Components.DynamicList;

/// <summary>Renders a single <see cref="Money"/> value: its native amount plus, when the
/// two currencies differ, a muted approximation converted live via
/// <see cref="ICurrencyConverter"/>.</summary>
public partial class SsMoneyCell : ComponentBase, IDisposable
{
  [Parameter, EditorRequired] public Money Value { get; set; }

  [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;
  [Inject] private ICurrencyConverter Converter { get; set; } = null!;
  [Inject] private ICultureContext CultureContext { get; set; } = null!;

  private Money? _converted;
  private CancellationTokenSource? _cts;

  protected override void OnInitialized()
  {
    CultureContext.Changed += OnCultureChanged;
  }

  /// <summary>
  /// Runs on every parameter change, so a new Value restarts conversion and drops the previous
  /// approximation.
  /// </summary>
  protected override async Task OnParametersSetAsync() => await ConvertAsync();

  /// <summary>
  /// Async void because it is an event handler; ConvertAsync swallows its own failures, so nothing
  /// escapes here.
  /// </summary>
  private async void OnCultureChanged()
  {
    await ConvertAsync();
    // Raised outside the render cycle, so the re-render must be marshalled through InvokeAsync.
    await InvokeAsync(StateHasChanged);
  }

  private async Task ConvertAsync()
  {
    // Cancelling the previous token first means an older, slower conversion cannot overwrite a
    // newer result.
    _cts?.Cancel();
    _cts?.Dispose();
    _cts = new CancellationTokenSource();
    // Cleared before the early return so a stale approximation vanishes when currencies now match
    // or none is set.
    _converted = null;

    var display = CultureContext.DisplayCurrency;
    if (display is null || string.Equals(display, Value.CurrencyCode, StringComparison.OrdinalIgnoreCase))
      return;
    try
    {
      _converted = await Converter.ConvertAsync(Value, display, _cts.Token);
    }
    catch (OperationCanceledException)
    {
      // Superseded by a newer conversion; fine.
    }
    catch
    {
      _converted = null; // conversion failure is non-fatal; native amount already rendered
    }
  }

  public void Dispose()
  {
    // Unsubscribing keeps the long-lived culture context from holding this component alive after
    // disposal.
    CultureContext.Changed -= OnCultureChanged;
    _cts?.Cancel();
    _cts?.Dispose();
  }
}
