// Stand-in for the MelnoLia.Globalization package (not served by any registry): only what MelnoLia.Controls uses.
namespace MelnoLia.Globalization;

/// <summary>An amount in one ISO 4217 currency.</summary>
public readonly record struct Money(decimal Amount, string CurrencyCode);
