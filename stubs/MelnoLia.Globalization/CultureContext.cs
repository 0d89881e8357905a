// Stand-in for the MelnoLia.Globalization package (not served by any registry): only what MelnoLia.Controls uses.
using System.Globalization;

namespace MelnoLia.Globalization;

/// <summary>The viewer's cultures and the currency amounts are shown in.</summary>
public interface ICultureContext
{
    /// <summary>Raised after any setting changes.</summary>
    event Action Changed;

    /// <summary>The ISO code amounts are converted to for display; null shows them as stored.</summary>
    string? DisplayCurrency { get; }

    Task SetDisplayCurrencyAsync(string? currencyCode);

    /// <summary>The culture texts are resolved in.</summary>
    CultureInfo UiCulture { get; }

    /// <summary>The culture numbers and dates are formatted in.</summary>
    CultureInfo FormatCulture { get; }
}

/// <summary>
/// Culture context a host registers per user (scoped): the thread's cultures at creation and a
/// display currency held in memory.
/// </summary>
public sealed class CultureContext : ICultureContext
{
    public event Action? Changed;

    public string? DisplayCurrency { get; private set; }

    public CultureInfo UiCulture { get; } = CultureInfo.CurrentUICulture;

    public CultureInfo FormatCulture { get; } = CultureInfo.CurrentCulture;

    public Task SetDisplayCurrencyAsync(string? currencyCode)
    {
        DisplayCurrency = currencyCode;
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
