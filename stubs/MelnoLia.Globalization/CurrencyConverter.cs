// Stand-in for the MelnoLia.Globalization package (not served by any registry): only what MelnoLia.Controls uses.
namespace MelnoLia.Globalization;

/// <summary>Converts an amount into another currency.</summary>
public interface ICurrencyConverter
{
    Task<Money> ConvertAsync(Money money, string targetCode, CancellationToken ct);
}

/// <summary>
/// Converts through a rate table the host gives it: each code's units per one unit of a common
/// base currency. A code missing from the table throws.
/// </summary>
public sealed class RateTableCurrencyConverter : ICurrencyConverter
{
    private readonly Dictionary<string, decimal> _rates;

    public RateTableCurrencyConverter(IReadOnlyDictionary<string, decimal> rates)
        => _rates = new Dictionary<string, decimal>(rates, StringComparer.OrdinalIgnoreCase);

    public Task<Money> ConvertAsync(Money money, string targetCode, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var amount = money.Amount / Rate(money.CurrencyCode) * Rate(targetCode);
        return Task.FromResult(new Money(amount, targetCode.ToUpperInvariant()));
    }

    private decimal Rate(string code) => _rates.TryGetValue(code, out var rate)
        ? rate
        : throw new KeyNotFoundException($"No rate for currency '{code}'.");
}

/// <summary>The converter for a host with no rates: every conversion fails.</summary>
public sealed class NullCurrencyConverter : ICurrencyConverter
{
    public Task<Money> ConvertAsync(Money money, string targetCode, CancellationToken ct)
        => Task.FromException<Money>(new NotSupportedException("No currency conversion is configured."));
}
