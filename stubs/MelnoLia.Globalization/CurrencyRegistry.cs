// Stand-in for the MelnoLia.Globalization package (not served by any registry): only what MelnoLia.Controls uses.
using System.Globalization;

namespace MelnoLia.Globalization;

/// <summary>One ISO 4217 currency: its code, symbol and minor-unit digits.</summary>
public sealed record CurrencyInfo(string Code, string Symbol, int Decimals);

/// <summary>The currencies a picker offers, and how an amount in each is written.</summary>
public static class CurrencyRegistry
{
    public static IReadOnlyList<CurrencyInfo> All { get; } =
    [
        new("GBP", "£", 2),
        new("EUR", "€", 2),
        new("USD", "$", 2),
        new("JPY", "¥", 0),
        new("VND", "₫", 0),
    ];

    /// <summary>
    /// The amount in the culture's currency pattern and separators, with the currency's own symbol
    /// and decimals; an unlisted code stands in for its symbol, with two decimals.
    /// </summary>
    public static string Format(Money money, CultureInfo culture)
    {
        var currency = All.FirstOrDefault(c => string.Equals(c.Code, money.CurrencyCode, StringComparison.OrdinalIgnoreCase))
            ?? new CurrencyInfo(money.CurrencyCode, money.CurrencyCode, 2);
        var format = (NumberFormatInfo)culture.NumberFormat.Clone();
        format.CurrencySymbol = currency.Symbol;
        format.CurrencyDecimalDigits = currency.Decimals;
        return money.Amount.ToString("C", format);
    }
}
